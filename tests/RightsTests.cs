/*
 * Checks rights through WikiManager directly on the "Intranet" provider, outside the example site:
 * roles are granted CrudRights flags on manager.Permissions, and CheckDemand or Demand is read for
 * the signed-in user, globally or for one wiki. Users.SignIn and SignOut set the current user for
 * the calls that follow.
 */
using System;
using System.Security;
using Telerik.Security.Permissions;
using Xunit;

namespace Telerik.Wiki.Tests
{
   /// <summary>
   /// The rights are granted as the host's permission set grants them: per role on the global
   /// permissions of a provider.
   /// </summary>
   public class RightsTests : IDisposable
   {
      private readonly WikiManager manager = new WikiManager("Intranet");
      private readonly IWiki wiki;

      public RightsTests()
      {
         Users.SignIn("admin");
         wiki = manager.CreateWiki(SiteTests.NewName("Rights"));
         manager.SaveWiki(wiki);
      }

      /// <summary>
      /// xUnit disposes each test's instance, so setting both roles back to 0 keeps one test's
      /// grants from reaching the next.
      /// </summary>
      public void Dispose()
      {
         Grant(manager.Permissions, "Anonymous", 0);
         Grant(manager.Permissions, "Editors", 0);
      }

      private static void Grant(ISecuredBase secured, string role, int rights)
      {
         PermissionManager.Default.SetRights(secured, role, rights);
      }

      [Fact]
      public void Anonymous_GetsTheRightsOfTheAnonymousRole()
      {
         Users.SignOut();
         Assert.False(manager.GetPermission(CrudRights.View).CheckDemand());
         Assert.False(manager.GetPermission(wiki).CheckDemand(CrudRights.View));

         Grant(manager.Permissions, "Anonymous", CrudRights.View);

         Assert.True(manager.GetPermission(CrudRights.View).CheckDemand());
         Assert.True(manager.GetPermission(wiki).CheckDemand(CrudRights.View));
         // A combined demand needs every flag, so View alone fails View | Create.
         Assert.False(manager.GetPermission(CrudRights.View | CrudRights.Create).CheckDemand());
         Assert.False(manager.GetPermission(wiki).CheckDemand(CrudRights.Modify));
      }

      [Fact]
      public void Users_GetTheRightsOfTheirRoles_AndUnrestrictedOnesPass()
      {
         Users.SignIn("writer");
         Assert.False(manager.GetPermission(CrudRights.Create).CheckDemand());
         // Demand throws SecurityException where CheckDemand would return false.
         Assert.Throws<SecurityException>(() => manager.GetPermission(wiki, CrudRights.Modify).Demand());

         Grant(manager.Permissions, "Editors", CrudRights.Create | CrudRights.Modify);

         Assert.True(manager.GetPermission(CrudRights.Create).CheckDemand());
         Assert.True(manager.GetPermission(wiki).CheckDemand(CrudRights.Modify));
         Assert.False(manager.GetPermission(wiki).CheckDemand(CrudRights.Delete));

         Users.SignIn("admin");
         // admin passes every right, Delete included, though no role here was granted it.
         Assert.True(manager.GetPermission(wiki).CheckDemand(CrudRights.All));
      }
   }
}
