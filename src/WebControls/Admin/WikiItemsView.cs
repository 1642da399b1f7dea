/*
 * Hosts the wiki admin views inside the control panel. It passes through the panel's content
 * manager and wiki manager, so child views such as the wiki list can reach them through Host.
 * CreateViews registers five views by name, each with title and description keys that are resolved
 * from the Messages resources.
 */
namespace Telerik.Wiki.WebControls.Admin
{
    using System.Web.UI;

    using Telerik.Cms.Engine;
    using Telerik.Cms.Engine.WebControls.Admin;
    using Telerik.Cms.Web.UI;
    using Telerik.Wiki.Resources;

    /// <summary>
    /// Host for the admin views of wikis; each view is registered by name with its title and
    /// description looked up in the Messages resources.
    /// </summary>
    public class WikiItemsView : ViewModeControl<WikiControlPanel>, IGenericContentHost
    {
        public ContentManager Manager
        {
            get { return this.Host.Manager; }
        }

        public WikiManager WikiManager
        {
            get { return this.Host.WikiManager; }
        }

        protected override void CreateViews()
        {
            // The first four registrations use resource keys named after the view itself.
            this.AddView<WikiItemListView>("WikiItemListView", "WikiItemListView_Title", "WikiItemListView_Description", null, Messages.ResourceManager);
            this.AddView<WikiEditView>("WikiEditView", "WikiEditView_Title", "WikiEditView_Description", null, Messages.ResourceManager);
            this.AddView<WikiNewView>("WikiNewView", "WikiNewView_Title", "WikiNewView_Description", null, Messages.ResourceManager);
            this.AddView<WikiPreviewView>("WikiPreviewView", "WikiPreviewView_Title", "WikiPreviewView_Description", null, Messages.ResourceManager);
            // The permissions view uses the shared PermissionsView resource keys rather than
            // wiki-specific ones.
            this.AddView<WikiPermissionsView>("WikiPermissionsView", "PermissionsView_Title", "PermissionsView_Description", null, Messages.ResourceManager);
        }
    }
}
