// Stand-in for the CMS host: users, roles and rights. Users and roles come from the "security"
// configuration section; rights per role are kept in memory for the lifetime of the site.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Security;
using Telerik.Security.Configuration;
using Telerik.Security.Permissions;

namespace Telerik.Security.Configuration
{
    public class SecuritySection : ConfigurationSection
    {
        private static SecuritySection current;

        /// <summary>Read once per AppDomain.</summary>
        public static SecuritySection Current
        {
            get { return current ?? (current = (SecuritySection)ConfigurationManager.GetSection("security")); }
        }

        [ConfigurationProperty("unrestrictedRoles", DefaultValue = "")]
        public string UnrestrictedRoles { get { return (string)this["unrestrictedRoles"]; } }

        /// <summary>Every role of the site, those without users (such as the anonymous role) too.</summary>
        [ConfigurationProperty("roles", DefaultValue = "")]
        public string Roles { get { return (string)this["roles"]; } }

        public string[] RoleNames
        {
            get { return SplitRoles(Roles); }
        }

        /// <summary>The roles of a comma or semicolon separated list.</summary>
        public static string[] SplitRoles(string roles)
        {
            return roles.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(r => r.Trim()).ToArray();
        }

        [ConfigurationProperty("users")]
        public UserElementCollection Users { get { return (UserElementCollection)this["users"]; } }

        public UserElement FindUser(string name)
        {
            return this.Users.Cast<UserElement>().FirstOrDefault(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class UserElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement() { return new UserElement(); }
        protected override object GetElementKey(ConfigurationElement element) { return ((UserElement)element).Name; }
    }

    public class UserElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name { get { return (string)this["name"]; } }

        [ConfigurationProperty("password", DefaultValue = "")]
        public string Password { get { return (string)this["password"]; } }

        [ConfigurationProperty("roles", DefaultValue = "")]
        public string Roles { get { return (string)this["roles"]; } }
    }
}

namespace Telerik.Security
{
    public static class UserManager
    {
        public static IPrincipal GetCurrentUser()
        {
            return HttpContext.Current != null ? HttpContext.Current.User : Thread.CurrentPrincipal;
        }

        public static string[] GetRolesForUser(string userName)
        {
            UserElement user = SecuritySection.Current.FindUser(userName);
            return user == null ? new string[0] : SecuritySection.SplitRoles(user.Roles);
        }
    }

    public static class SecurityManager
    {
        public static string GetCurrentUserName()
        {
            IPrincipal user = UserManager.GetCurrentUser();
            return user != null && user.Identity.IsAuthenticated ? user.Identity.Name : string.Empty;
        }

        public static string[] GetCurrentUserRoles()
        {
            string name = GetCurrentUserName();
            return name.Length == 0 ? new string[0] : UserManager.GetRolesForUser(name);
        }

        public static bool IsCurrentUserUnrestricted()
        {
            string[] unrestricted = SecuritySection.SplitRoles(SecuritySection.Current.UnrestrictedRoles);
            return GetCurrentUserRoles().Any(r => unrestricted.Contains(r, StringComparer.OrdinalIgnoreCase));
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class SecuredAttribute : Attribute
    {
    }

    /// <summary>Membership for forms sign-in, reading users from the "security" section.</summary>
    public class ConfigMembershipProvider : MembershipProvider
    {
        public override bool ValidateUser(string username, string password)
        {
            UserElement user = SecuritySection.Current.FindUser(username);
            return user != null && user.Password == password;
        }

        public override string ApplicationName { get; set; }
        public override bool EnablePasswordReset { get { return false; } }
        public override bool EnablePasswordRetrieval { get { return false; } }
        public override int MaxInvalidPasswordAttempts { get { return 0; } }
        public override int MinRequiredNonAlphanumericCharacters { get { return 0; } }
        public override int MinRequiredPasswordLength { get { return 0; } }
        public override int PasswordAttemptWindow { get { return 0; } }
        public override MembershipPasswordFormat PasswordFormat { get { return MembershipPasswordFormat.Clear; } }
        public override string PasswordStrengthRegularExpression { get { return string.Empty; } }
        public override bool RequiresQuestionAndAnswer { get { return false; } }
        public override bool RequiresUniqueEmail { get { return false; } }
        public override bool ChangePassword(string username, string oldPassword, string newPassword) { throw new NotSupportedException(); }
        public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer) { throw new NotSupportedException(); }
        public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status) { throw new NotSupportedException(); }
        public override bool DeleteUser(string username, bool deleteAllRelatedData) { throw new NotSupportedException(); }
        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords) { throw new NotSupportedException(); }
        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords) { throw new NotSupportedException(); }
        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords) { throw new NotSupportedException(); }
        public override int GetNumberOfUsersOnline() { return 0; }
        public override string GetPassword(string username, string answer) { throw new NotSupportedException(); }
        public override MembershipUser GetUser(string username, bool userIsOnline) { return null; }
        public override MembershipUser GetUser(object providerUserKey, bool userIsOnline) { return null; }
        public override string GetUserNameByEmail(string email) { return null; }
        public override string ResetPassword(string username, string answer) { throw new NotSupportedException(); }
        public override bool UnlockUser(string userName) { return false; }
        public override void UpdateUser(MembershipUser user) { throw new NotSupportedException(); }
    }

    /// <summary>Roles for the role manager, reading them from the "security" section.</summary>
    public class ConfigRoleProvider : RoleProvider
    {
        public override string[] GetRolesForUser(string username) { return UserManager.GetRolesForUser(username); }
        public override bool IsUserInRole(string username, string roleName) { return GetRolesForUser(username).Contains(roleName, StringComparer.OrdinalIgnoreCase); }
        public override string[] GetAllRoles() { return SecuritySection.Current.RoleNames; }
        public override bool RoleExists(string roleName) { return GetAllRoles().Contains(roleName); }
        public override string ApplicationName { get; set; }
        public override void AddUsersToRoles(string[] usernames, string[] roleNames) { throw new NotSupportedException(); }
        public override void CreateRole(string roleName) { throw new NotSupportedException(); }
        public override bool DeleteRole(string roleName, bool throwOnPopulatedRole) { throw new NotSupportedException(); }
        public override string[] FindUsersInRole(string roleName, string usernameToMatch) { throw new NotSupportedException(); }
        public override string[] GetUsersInRole(string roleName) { throw new NotSupportedException(); }
        public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames) { throw new NotSupportedException(); }
    }
}

namespace Telerik.Security.Permissions
{
    public static class CrudRights
    {
        public const int View = 1;
        public const int Create = 2;
        public const int Modify = 4;
        public const int Delete = 8;
        public const int ChangePermissions = 16;
        public const int All = View | Create | Modify | Delete | ChangePermissions;
    }

    public interface ISecuredBase
    {
        Guid ID { get; }
        ISecuredBase Parent { get; set; }
        bool InheritsPermissions { get; }
        void SetInheritance();
        void BreakInheritance(bool copyParentPermissions);
    }

    public interface ISecured : ISecuredBase
    {
    }

    /// <summary>Rights granted to roles, per secured object.</summary>
    public class PermissionManager
    {
        public static readonly PermissionManager Default = new PermissionManager();
        private readonly Dictionary<Guid, Dictionary<string, int>> rights = new Dictionary<Guid, Dictionary<string, int>>();

        /// <summary>The rights a role holds on an object, from its parent while it inherits.</summary>
        public int GetRights(ISecuredBase secured, string role)
        {
            if (secured.InheritsPermissions && secured.Parent != null)
                return GetRights(secured.Parent, role);
            lock (rights)
            {
                Dictionary<string, int> roles;
                int value;
                return role != null && rights.TryGetValue(secured.ID, out roles) && roles.TryGetValue(role, out value) ? value : 0;
            }
        }

        public void SetRights(ISecuredBase secured, string role, int value)
        {
            lock (rights)
            {
                Dictionary<string, int> roles;
                if (!rights.TryGetValue(secured.ID, out roles))
                    rights[secured.ID] = roles = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                roles[role] = value;
            }
        }

        /// <summary>Drops the object's own rights, so that it starts again from none.</summary>
        public void ResetPermissions(ISecuredBase secured)
        {
            lock (rights)
                rights.Remove(secured.ID);
        }
    }

    public class ApplicationPermission
    {
        private readonly ISecuredBase secured;
        private int requestedRights;

        public ApplicationPermission(ISecuredBase secured, int requestedRights)
        {
            this.secured = secured;
            this.requestedRights = requestedRights;
        }

        public virtual bool CheckDemand()
        {
            if (SecurityManager.IsCurrentUserUnrestricted())
                return true;
            int granted = 0;
            foreach (string role in SecurityManager.GetCurrentUserRoles())
                granted |= PermissionManager.Default.GetRights(secured, role);
            return (requestedRights & ~granted) == 0;
        }

        public bool CheckDemand(int rights)
        {
            this.requestedRights = rights;
            return CheckDemand();
        }

        public void Demand()
        {
            if (!CheckDemand())
                throw new SecurityException("The current user does not hold the requested rights.");
        }

        public bool IsSubsetOf(ApplicationPermission target)
        {
            return target != null && (requestedRights & ~target.requestedRights) == 0;
        }
    }

    /// <summary>The permission object a secured object gives for one role: the rights granted to it.</summary>
    public abstract class SecuredPermissions
    {
        public abstract Guid ID { get; }

        public virtual ISecuredBase Parent { get; set; }

        public virtual bool InheritsPermissions { get { return false; } }

        protected PermissionManager Manager { get { return PermissionManager.Default; } }

        public ApplicationPermission GetPermission(string role)
        {
            ISecuredBase self = (ISecuredBase)this;
            return new ApplicationPermission(self, Manager.GetRights(self, role));
        }
    }
}

namespace Telerik.Cms.Engine.Security
{
    public class GlobalPermissions : SecuredPermissions, ISecured
    {
        private readonly Guid id;

        public GlobalPermissions(string providerName)
        {
            this.ProviderName = providerName;
            using (MD5 md5 = MD5.Create())
                this.id = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes("global:" + providerName)));
        }

        public string ProviderName { get; private set; }

        public override Guid ID { get { return id; } }

        public void SetInheritance() { }

        public void BreakInheritance(bool copyParentPermissions) { }
    }

    public class GlobalPermission : ApplicationPermission
    {
        public GlobalPermission(GlobalPermissions secured, int requestedRights)
            : base(secured, requestedRights)
        {
        }
    }

    public class ItemPermissions : SecuredPermissions
    {
        private readonly Guid id;

        public ItemPermissions(Guid itemId)
        {
            this.id = itemId;
        }

        public override Guid ID { get { return id; } }
    }
}
