using System.Security.Principal;
using System.Threading;
using System.Web.Security;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telerik.Wiki.Tests
{
   /// <summary>
   /// Signs a user of the test configuration in or out, as forms sign-in does for a request.
   /// </summary>
   internal static class Users
   {
      /// <summary>
      /// The configuration is read before the first RolePrincipal is made, as the host reads it at
      /// start: under Mono, System.Web's role classes put the web configuration system in place of
      /// the application's configuration file.
      /// </summary>
      static Users()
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
