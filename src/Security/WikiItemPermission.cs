namespace Telerik.Wiki.Security
{
	using System;
	using System.Security.Permissions;
	using System.Web.Security;
	using Telerik.Security;
	using Telerik.Security.Permissions;

	/// <summary>
	/// Wiki item secured permission.
	/// </summary>
	public class WikiItemPermission : ApplicationPermission
	{
		private IWiki wiki;
		private WikiManager wikiManager;

		/// <overloads>Initializes a new instance of the <see cref="WikiItemPermission"/> class.</overloads>
		/// <summary>
		/// Initializes a new instance of the <see cref="WikiItemPermission"/> class.
		/// </summary>
		/// <param name="wiki">The wiki.</param>
		/// <param name="parent">The parent.</param>
		public WikiItemPermission(IWiki wiki, ISecuredBase parent, int requiredRights)
			: base(new WikiItemPermissions(wiki, parent), requiredRights)
		{
			this.wiki = wiki;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WikiItemPermission"/> class.
		/// </summary>
		/// <param name="wiki">The wiki.</param>
		/// <param name="parent">The parent.</param>
		public WikiItemPermission(IWiki wiki, ISecuredBase parent)
			: this(wiki, parent, 0)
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
			// Unrestricted users pass before any anonymous or owner check is made.
			if (SecurityManager.IsCurrentUserUnrestricted())
			{
				return true;
			}

			RolePrincipal user = UserManager.GetCurrentUser() as RolePrincipal;

			// Anonymous visitors are checked against the per-wiki rights of the anonymous role for
			// this wiki.
			if (user == null || !user.Identity.IsAuthenticated)
			{
				string role = this.WikiManager.AnonymousRole;
				return this.IsSubsetOf(this.WikiManager.GetPermissions(this.wiki).GetPermission(role));
			}

			string owner = this.wiki.Owner;
			string currentUser = SecurityManager.GetCurrentUserName();

			// The owner of the wiki gets every right on it; the name match ignores case, and an
			// empty owner never matches.
			if (!string.IsNullOrEmpty(owner) && owner.Equals(currentUser, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}

			// Other users fall back to the role rights stored for the item and its parent.
			return base.CheckDemand();
		}
	}
}
