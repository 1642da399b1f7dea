/*
 * Back-end control panel for the wiki module. It registers the items, categories, tags and
 * permissions views, and adds the comments view only when the current content provider allows
 * comments. All data access goes through one lazily built WikiManager for the panel's
 * ProviderName, and Manager exposes that manager's ContentManager. When no provider has been
 * chosen, GetDefaultProviderName uses the personalized or configured default, or else the first
 * configured provider the user may view.
 */
using System.Web.UI.WebControls;
using Telerik.Cms.Engine;
using Telerik.Cms.Engine.WebControls.Admin;
using Telerik.Cms.Web.UI.Backend;
using Telerik.Personalization;
using Telerik.Security;
using Telerik.Security.Configuration;
using Telerik.Security.Permissions;
using Telerik.Wiki.Configuration;
using Telerik.Wiki.Resources;
using Telerik.Wiki.Security;

namespace Telerik.Wiki.WebControls.Admin
{
	/// <summary/>
    public class WikiControlPanel : ProviderControlPanel<WikiControlPanel>, IGenericContentHost
	{
		/// <summary>
		/// Built on first use of the WikiManager property and then reused, so it stays bound to the
		/// ProviderName current at that moment.
		/// </summary>
		private WikiManager wikiManager;
        
        /// <summary>
        /// Gets or sets the provider selector panel title.
        /// </summary>
        public override string ProviderSelectorPanelTitle
        {
            // The title always comes from the wiki resources; a value assigned through the setter
            // goes to the base but is not returned here.
            get { return Messages.ExploreWiki; }
            set { base.ProviderSelectorPanelTitle = value; }
        }

        /// <summary>
        /// Creates the views.
        /// </summary>
        protected override void CreateViews()
        {
            //Items view
            base.AddView<WikiItemsView>("WikiItemsView", "WikiItemsView_Title", "WikiItemsView_Description", "all", Messages.ResourceManager);

            //Categories view
            base.AddView<WikiCategoriesView>("WikiCategoriesView", "CategoriesView_Title", "CategoriesView_Description", "all", Messages.ResourceManager);

            // Tags view
            base.AddView<WikiTagsView>("WikiTagsView", "TagsView_Title", "TagsView_Description", "all", Messages.ResourceManager);

            //Comments view
            if (Manager.Provider.AllowComments)
                AddView<WikiCommentsView>(null, "Comments", "CommentsDescription", "comments", Messages.ResourceManager);

            //Permissions view
            AddView<PermissionsView>("PermissionsView", "PermissionsView_Title", "PermissionsView_Description", "globalPerm", Messages.ResourceManager);
        }

		/// <summary>
		/// Gets the wiki module <see cref="ContentManager"/> instance.
		/// </summary>
		public ContentManager Manager {
			get {
				return WikiManager.Content;
			}
		}

		/// <summary>
		/// Gets the instance of the wiki manager
		/// </summary>
		public WikiManager WikiManager {
			get {
				if (wikiManager == null)
					wikiManager = new WikiManager(ProviderName);
				return wikiManager;
			}
		}

		/// <summary/>
		protected override string GetDefaultProviderName() {
			string providerName = PersonalizationManager.DefaultInstance.GetModuleValue<string>(
                "defaultProvider", Messages.Module_Name);
			// An empty or missing personalized value falls back to the configured default content
			// provider.
			string defaultProviderName = string.IsNullOrEmpty(providerName) ? ConfigHelper.Handler.DefaultContentProvider : providerName;

			// View permission is checked against the security root registered under that provider
			// name.
			WikiGlobalPermission permission = new WikiGlobalPermission(
				(WikiGlobalPermissions)WikiManager.SecurityRoots[defaultProviderName], CrudRights.View);
			if (permission.CheckDemand())
				return defaultProviderName;

			// Otherwise the configured providers are tried in order, and the first one the user
			// may view wins.
			foreach (GenericContentElement element in ConfigHelper.Handler.GenericContentProviders) {
				permission = new WikiGlobalPermission((WikiGlobalPermissions)WikiManager.SecurityRoots[element.ProviderName], CrudRights.View);
				if (permission.CheckDemand())
					return element.ProviderName;
			}
			// An empty string means the user may view none of the providers.
			return string.Empty;
		}
	}
}
