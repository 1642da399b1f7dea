using System.Security.Principal;
using System.Threading;
using System.Web.Security;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
   [AttributeUsage(AttributeTargets.Method)]
   internal sealed class ModuleInitializerAttribute : Attribute
   {
   }
}

namespace Telerik.Wiki.Tests
{
   /// <summary>
   /// Signs a user of the test configuration in or out, as forms sign-in does for a request.
   /// </summary>
   internal static class Users
   {
      /// <summary>
      /// Runs as the test assembly loads, before any test: the configuration is read before
      /// anything of System.Web is used, as the host reads it at start. Under Mono, System.Web
      /// puts the web configuration system in place of the application's configuration file.
      /// </summary>
      [System.Runtime.CompilerServices.ModuleInitializer]
      internal static void ReadConfiguration()
      {
         // The tests' AppDomain stands for an application at the site's root, as the host's is.
         System.AppDomain.CurrentDomain.SetData(".appVPath", "/");
         Assert.NotEmpty(Configuration.ConfigHelper.Handler.DefaultContentProvider);
         Assert.NotEmpty(Telerik.Security.Configuration.SecuritySection.Current.UnrestrictedRoles);
         Assert.NotEmpty(Telerik.Cms.Engine.ContentManager.Providers);
      }

      public static void SignIn(string name)
      {
         Thread.CurrentPrincipal = new RolePrincipal(new GenericIdentity(name));
      }

      public static void SignOut()
      {
         SignIn(string.Empty);
      }
   }
}
