/*
 * Checks what WikiModule registers with the CMS and that control descriptions are read from
 * resources. The registration test covers the name and texts, the four toolbox controls in order,
 * the security roots, the control panel and the single indexing client; the second test reads a
 * property description and an embedded template description through reflection.
 */
using System.Linq;
using Telerik.Framework.Search;
using Telerik.Wiki.Security;
using Telerik.Wiki.WebControls;
using Telerik.Wiki.WebControls.Admin;
using Telerik.Wiki.WebControls.Search;
using Xunit;

namespace Telerik.Wiki.Tests
{
   public class WikiModuleTests
   {
      private readonly WikiModule module = new WikiModule();

      [Fact]
      public void Registration_GivesTextsToolboxSecurityRootsPanelAndIndexClient()
      {
         Assert.Equal("Wiki", module.Name);
         Assert.False(string.IsNullOrEmpty(module.Title));
         Assert.False(string.IsNullOrEmpty(module.Description));

         var controls = module.Controls;
         // Assert.Equal compares the control types in sequence, so their order is part of the
         // check.
         Assert.Equal(new[] { typeof(WikiView), typeof(WikiSearchBox), typeof(WikiCombinedSearchResult), typeof(WikiAdmin) }, controls.Select(c => c.ControlType));
         Assert.All(controls, c => Assert.False(string.IsNullOrEmpty(c.DisplayName) || string.IsNullOrEmpty(c.Description)));

         // The keys are sorted before comparing, so the dictionary's own order does not matter;
         // the module's SecurityRoot must be the very object stored under "Wiki".
         Assert.Equal(new[] { "Intranet", "Wiki" }, module.SecurityRoots.Keys.OrderBy(k => k));
         Assert.All(module.SecurityRoots.Values, root => Assert.IsType<WikiGlobalPermissions>(root));
         Assert.Same(module.SecurityRoots["Wiki"], module.SecurityRoot);
         Assert.IsType<WikiControlPanel>(module.CreateControlPanel(null));

         // Single throws unless exactly one client is returned, and the cast fails unless it is an
         // IndexingServiceClientInfo.
         var client = (IndexingServiceClientInfo)module.GetSeviceClients().Single();
         Assert.Equal("WikiIndex", client.Name);
         Assert.Equal(typeof(WikiIndexProvider), client.ProviderType);
         Assert.Equal(typeof(WikiIndexSettingsControl).FullName, client.SettingsControlType);
         Assert.Equal(typeof(WikiIndexViewControl).FullName, client.ViewControlType);
      }

      [Fact]
      public void Descriptions_AreReadFromTheResources()
      {
         var property = System.ComponentModel.TypeDescriptor.GetProperties(typeof(WikiView))["WikiName"];
         Assert.Equal("The name of the wiki to show.", property.Description);

         var template = (Telerik.Web.EmbeddedTemplateAttribute)typeof(WikiView).GetProperty("SingleItemTemplatePath")
            .GetCustomAttributes(typeof(Telerik.Web.EmbeddedTemplateAttribute), false).Single();
         Assert.Equal("Template of a wiki page.", template.Description);
      }
   }
}
