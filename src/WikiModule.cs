/*
 * Presents the wiki module to the host: its name, title and description from Messages, its toolbox
 * controls, its control panel and one search indexing client. Its security roots come from the
 * dictionary that WikiManager shares, which holds one root per configured content provider.
 */
using System.Collections.Generic;
using Telerik.Security.Permissions;
using Telerik.Wiki.Configuration;
using Telerik.Wiki.Resources;
using Telerik.Wiki.WebControls;
using Telerik.Wiki.WebControls.Admin;
using Telerik.Web;
using System.Web.UI;
using Telerik.Search;
using Telerik.Wiki.WebControls.Search;

namespace Telerik.Wiki
{
   public class WikiModule : SecuredModule,Telerik.Framework.Search.IIndexingSupportModule
   {
      /// <summary>
      /// Returns a single indexing client named WikiIndex. The settings and view controls are
      /// passed by their full type names rather than as types.
      /// </summary>
      public Telerik.Framework.Search.IServiceClientInfo[] GetSeviceClients()
      {

         Telerik.Framework.Search.IServiceClientInfo[] res = new Telerik.Framework.Search.IServiceClientInfo[1];
         res[0] = new Telerik.Framework.Search.IndexingServiceClientInfo("WikiIndex", typeof(WikiIndexProvider), typeof(WikiIndexSettingsControl).FullName, typeof(WikiIndexViewControl).FullName, "WikiIndexProvider");
         return res;
      }



      /// <summary>
      /// Builds a new list on every read, so a change made to one result does not carry into later
      /// reads.
      /// </summary>
      public override IList<IToolboxItem> Controls
      {
         get
         {
            IList<IToolboxItem> items = new List<IToolboxItem>();

            items.Add(new WikiViewToolboxItem());

            items.Add(
               new Web.ToolboxItem(typeof(WikiSearchBox))
               {
                  DisplayName = Resources.Messages.WikiSearchBox_DisplayName,
                  Description = Resources.Messages.WikiSearchBox_Description

               });

            items.Add(
               new Web.ToolboxItem(typeof(WikiCombinedSearchResult))
               {
                  DisplayName = Resources.Messages.WikiSearchResult_DisplayName,
                  Description = Resources.Messages.WikiSearchResult_Description

               });

            items.Add(
              new Web.ToolboxItem(typeof(WikiAdmin))
              {
                 DisplayName = Resources.Messages.WikiAdmin_DisplayName,
                 Description = Resources.Messages.WikiAdmin_Description

              });

            return items;
         }
      }

      public override string Description
      {
         get { return Messages.Module_Description; }
      }

      public override string Name
      {
         get { return Messages.Module_Name; }
      }

      public override string Title
      {
         get { return Messages.Module_Title; }
      }

      public override ISecured SecurityRoot
      {
         // Looks up the root for the configured default provider. If that name has no entry, the
         // dictionary indexer throws KeyNotFoundException.
         get { return this.SecurityRoots[ConfigHelper.Handler.DefaultProvider]; }
      }

      public override IDictionary<string, ISecured> SecurityRoots
      {
         // Shares WikiManager's lazily built dictionary, so the module and every WikiManager use
         // the same root objects.
         get { return WikiManager.SecurityRoots; }
      }

      public override Control CreateControlPanel(TemplateControl parent)
      {
         // Creates a new panel on each call and does not use parent.
         return new WikiControlPanel();
      }
   }
}
