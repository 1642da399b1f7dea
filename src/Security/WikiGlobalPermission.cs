namespace Telerik.Wiki.Security
{
	using System.Web.Security;
	using System.Web;
	using Telerik.Cms.Engine.Security;
	using Telerik.Security;
	using Telerik.Security.Permissions;

	/// <summary>
	/// A Wiki permission class.  Used to perform a security demand.
	/// </summary>
	public class WikiGlobalPermission : GlobalPermission
	{
		private WikiManager wikiManager;

		/// <overloads>Initializes a new instance of the <see cref="GlobalPermission"/> class.</overloads>
		/// <summary>
		/// Initializes a new instance of the <see cref="GlobalPermission"/> class.
		/// </summary>
		/// <param name="secObj">The sec obj.</param>
		public WikiGlobalPermission(WikiGlobalPermissions secObj)
			: base(secObj, 0)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GlobalPermission"/> class.
		/// </summary>
		/// <param name="secObj">The sec obj.</param>
		/// <param name="requestedRights">The requested rights.</param>
		public WikiGlobalPermission(WikiGlobalPermissions secObj, int requestedRights)
			:
				base(secObj, requestedRights)
		{
		}

		/// <summary>
		/// Gets or sets the wiki manager.
		/// </summary>
		/// <value>The wiki manager.</value>
		public WikiManager WikiManager
		{
			get
			{
				// The manager is created on first use with the default content provider unless one
				// was assigned first.
				if (this.wikiManager == null)
				{
					this.wikiManager = new WikiManager(WikiManager.DefaultContentProvider);
				}

				return this.wikiManager;
			}

			set
			{
				this.wikiManager = value;
			}
		}


		/// <summary>
		/// Performs a runtime security check.
		/// </summary>
		/// <returns>true if demand succeeds, else false.</returns>
		public override bool CheckDemand()
		{
			// Only a RolePrincipal counts as a signed-in user here; any other principal type is
			// checked as anonymous.
			RolePrincipal user = UserManager.GetCurrentUser() as RolePrincipal;
			if (user == null || !user.Identity.IsAuthenticated)
			{
				// Anonymous visitors are checked against the rights granted to the manager's
				// anonymous role, not the base role check.
				string role = this.WikiManager.AnonymousRole;
				// The demand passes only if every requested right is also granted to that role.
				return this.IsSubsetOf(this.WikiManager.Permissions.GetPermission(role));
			}

			// Authenticated users fall through to the base global permission check.
			return base.CheckDemand();
		}
	}
}
