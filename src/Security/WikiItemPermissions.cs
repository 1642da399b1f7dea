namespace Telerik.Wiki.Security
{
	using System;
	using Telerik.Cms.Engine.Security;
	using Telerik.Security;
	using Telerik.Security.Permissions;

	/// <summary>
	/// List with wiki item permissions.
	/// </summary>
	public class WikiItemPermissions : ItemPermissions, ISecuredBase
	{
		private IWiki wiki;
		private ISecuredBase parent;
		private WikiManager wikiManager;


		/// <overloads>Initializes a new instance of the <see cref="WikiItemPermissions"/> class.</overloads>
		/// <summary>
		/// Initializes a new instance of the <see cref="WikiItemPermissions"/> class.
		/// </summary>
		/// <param name="itemId">The item id.</param>
		public WikiItemPermissions(Guid itemId)
			: base(itemId)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WikiItemPermissions"/> class.
		/// </summary>
		/// <param name="itemId">The item id.</param>
		/// <param name="parent">The parent security.</param>
		public WikiItemPermissions(Guid itemId, ISecuredBase parent)
			: base(itemId)
		{
			this.parent = parent;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WikiItemPermissions"/> class.
		/// </summary>
		/// <param name="wiki">The wiki.</param>
		public WikiItemPermissions(IWiki wiki)
			: base(wiki.ID)
		{
			this.wiki = wiki;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WikiItemPermissions"/> class.
		/// </summary>
		/// <param name="wiki">The wiki.</param>
		/// <param name="parent">The parent.</param>
		public WikiItemPermissions(IWiki wiki, ISecuredBase parent)
			: base(wiki.ID)
		{
			this.wiki = wiki;
			this.parent = parent;
		}

		/// <summary>
		/// Gets a value indicating whether item permission set inherit their parent layout.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if inherits permissions; otherwise, <c>false</c>.
		/// </value>
		public override bool InheritsPermissions
		{
			get
			{
				// Inheritance is read from the wiki record itself, so this resolves the wiki
				// through the Wiki property if it was built from an ID only.
				return this.Wiki.InheritsPermissions;
			}
		}

		#region ISecuredBase Members

		void ISecuredBase.SetInheritance()
		{
			// The flag is saved on the wiki before the cached permissions are reset, so the reset
			// sees the new state.
			this.Wiki.InheritsPermissions = true;
			// This saves the wiki field as it is; it is only filled if the Wiki getter above has
			// already run, which it has on this line.
			this.WikiManager.SaveWiki(this.wiki);
			Manager.ResetPermissions(this);
		}

		void ISecuredBase.BreakInheritance(bool copyParentPermissions)
		{
			// The parent's permissions are not copied here, whatever copyParentPermissions says;
			// only the flag changes.
			this.Wiki.InheritsPermissions = false;
			this.WikiManager.SaveWiki(this.wiki);
			// This resets the cached permissions so that later checks reread them with the new
			// inheritance state.
			Manager.ResetPermissions(this);
		}

		#endregion

		#region ISecured Members

		/// <summary>
		/// Gets or sets the parent.
		/// </summary>
		/// <value>The parent.</value>
		public override ISecuredBase Parent
		{
			get
			{
				return this.parent;
			}

			set
			{
				this.parent = value;
			}
		}

		/// <summary>
		/// Resets the permissions.
		/// </summary>
		public virtual void ResetPermissions()
		{
			Manager.ResetPermissions(this);
		}

		#endregion

		/// <summary>
		/// Gets or sets the wiki manager.
		/// </summary>
		/// <value>The wiki manager.</value>
		public WikiManager WikiManager
		{
			get
			{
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
		/// Gets or sets the wiki item.
		/// </summary>
		/// <value>The wiki item.</value>
		public IWiki Wiki
		{
			get
			{
				// The wiki is loaded by ID on first use when the constructor was given only an ID.
				if (this.wiki == null)
				{
					this.wiki = this.WikiManager.GetWiki(ID);
				}

				return this.wiki;
			}

			set
			{
				this.wiki = value;
			}
		}
	}
}
