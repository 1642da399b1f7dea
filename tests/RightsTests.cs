using System;
using System.Security;
using Telerik.Security.Permissions;
using Telerik.Wiki.Security;
using Xunit;

namespace Telerik.Wiki.Tests
{
   /// <summary>
   /// The rights are granted as the host's permission set grants them: per role on the global
   /// permissions of a provider, or on a wiki whose inheritance is broken.
   /// </summary>
   public class RightsTests : IDisposable
   {
      private readonly WikiManager manager = new WikiManager("Intranet");
      private readonly IWiki wiki;

      public RightsTests()
      {
         Users.SignIn("admin");
         wiki = manager.CreateWiki("Rights" + Guid.NewGuid().ToString("N"));
         manager.SaveWiki(wiki);
      }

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
         Assert.False(manager.GetPermission(CrudRights.View | CrudRights.Create).CheckDemand());
         Assert.False(manager.GetPermission(wiki).CheckDemand(CrudRights.Modify));
      }

      [Fact]
      public void Users_GetTheRightsOfTheirRoles_AndUnrestrictedOnesPass()
      {
         Users.SignIn("writer");
         Assert.False(manager.GetPermission(CrudRights.Create).CheckDemand());
         Assert.Throws<SecurityException>(() => manager.GetPermission(wiki, CrudRights.Modify).Demand());

         Grant(manager.Permissions, "Editors", CrudRights.Create | CrudRights.Modify);

         Assert.True(manager.GetPermission(CrudRights.Create).CheckDemand());
         Assert.True(manager.GetPermission(wiki).CheckDemand(CrudRights.Modify));
         Assert.False(manager.GetPermission(wiki).CheckDemand(CrudRights.Delete));

         Users.SignIn("admin");
         Assert.True(manager.GetPermission(wiki).CheckDemand(CrudRights.All));
      }

      [Fact]
      public void Owner_GetsEveryRightOnTheirWikiOnly()
      {
         Users.SignIn("editor");
         IWiki own = manager.CreateWiki("Own" + Guid.NewGuid().ToString("N"));
         manager.SaveWiki(own);

         Assert.True(manager.GetPermission(own).CheckDemand(CrudRights.All));
         Assert.False(manager.GetPermission(wiki).CheckDemand(CrudRights.Modify));

         Users.SignIn("writer");
         Assert.False(manager.GetPermission(own).CheckDemand(CrudRights.Modify));
      }

      [Fact]
      public void ItemRights_InheritTheGlobalOnesUntilInheritanceIsBroken()
      {
         Grant(manager.Permissions, "Editors", CrudRights.View);
         WikiItemPermissions permissions = manager.GetPermissions(wiki);

         ((ISecuredBase)permissions).BreakInheritance(false);

         Assert.False(manager.GetWiki(wiki.ID).InheritsPermissions);
         Users.SignIn("writer");
         Assert.False(manager.GetPermission(wiki).CheckDemand(CrudRights.View));
         Grant(manager.GetPermissions(wiki.ID), "Editors", CrudRights.View | CrudRights.Modify);
         Assert.True(manager.GetPermission(wiki).CheckDemand(CrudRights.Modify));

         ((ISecuredBase)manager.GetPermissions(wiki.ID)).SetInheritance();

         Assert.True(manager.GetWiki(wiki.ID).InheritsPermissions);
         Assert.True(manager.GetPermission(wiki).CheckDemand(CrudRights.View));
         Assert.False(manager.GetPermission(wiki).CheckDemand(CrudRights.Modify));
      }
   }
}
