namespace Telerik.Wiki.Security
{
	using System;
	using System.Collections;
	using Telerik.Cms.Engine.Security;
	using Telerik.Security;

	/// <summary>
	/// A list of wiki permissions.
	/// </summary>
	public class WikiGlobalPermissions : GlobalPermissions
	{
		private WikiManager wikiManager;

		/// <summary>
		/// Initializes a new instance of the <see cref="WikiGlobalPermissions"/> class.
		/// </summary>
		/// <param name="providerName">Name of the provider.</param>
		public WikiGlobalPermissions(string providerName)
			: base(providerName)
		{
		}

		/// <summary>
		/// Gets the wiki permissions list.
		/// </summary>
		/// <value>The wiki permissions.</value>
		[Secured]
		public IList WikiPermissions
		{
			get
			{
				// The list is rebuilt from the manager on every read, so each access returns new
				// permission objects.
				IList wikis = this.WikiManager.GetWikis();
				IList wikiPermissions = new System.Collections.Generic.List<WikiItemPermissions>(wikis.Count);

				foreach (IWiki wiki in wikis)
				{
					// Each item permission gets this collection as its parent so that inheritance
					// can fall back to the global rights.
					var perm = new WikiItemPermissions(wiki, this);
					// This shares this collection's manager, so items use the same provider
					// instead of creating a default one.
					perm.WikiManager = this.WikiManager;

					wikiPermissions.Add(perm);
				}

				return wikiPermissions;
			}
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
	}
}
