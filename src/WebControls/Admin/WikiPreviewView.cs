/*
 * Shows a back-office summary of one wiki, chosen by ParentId, with tabs and links to its preview,
 * edit and permissions views. InitializeControls sets the back link first, then loads the wiki
 * and, if one is found, passes it to SetContentEditForm for the tab strip and to SetContentPreview
 * for the edit links, the FAQ column and, through ShowWikiProperties, the name, description,
 * owner, creation time and page count. Permission checks through WikiManager decide which tabs and
 * edit links stay visible. Template controls are looked up in Container by ID each time a property
 * is read.
 */
namespace Telerik.Wiki.WebControls.Admin
{
    #region Using directives
    using System;
    using System.ComponentModel;
    using System.Security;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using Telerik.Wiki;
    using Telerik.Wiki.Resources;
    using SecurityPermissions = Telerik.Security.Permissions;
    using Telerik.Cms.Web.UI;
    using Telerik.Wiki.Security;
    using Telerik.Web.UI;
    using Telerik.Security.Permissions;
    using Telerik.Cms.Engine;
    #endregion // Using directives


    /// <summary>
    /// Hosted by a WikiItemsView; every navigation URL in this view comes from
    /// CreateHostViewCommand, given the target view type and the wiki ID as a string.
    /// </summary>
    public class WikiPreviewView : ViewModeControl<WikiItemsView>
    {
        #region Template

        /// <summary>
        /// The name of the embedded template
        /// </summary>
        private const string layoutTemplateName = "Telerik.Wiki.Resources.ControlTemplates.Backend.WikiPreviewView.ascx";

        public override string Title
        {
            // The title is read from the localized Messages resource.
            get { return Telerik.Wiki.Resources.Messages.WikiPreviewView_Title; }
            set { base.Title = value; }
        }

        /// <summary>
        /// Gets or sets the path to an .ascx file that is 
        /// used as a layout template for this control.
        /// </summary>
        [WebSysTemplate(
            layoutTemplateName,
             "WikiPreviewView_Preview_Desc",
             "/Wiki/",
             false, "2009-07-31")]
        public override string LayoutTemplatePath
        {
            get { return base.LayoutTemplatePath; }
            set { base.LayoutTemplatePath = value; }
        }

        /// <summary>
        /// Gets the name of the ascx layout template.
        /// </summary>
        /// <value></value>
        protected override string LayoutTemplateName
        {
            get
            {
                return layoutTemplateName;
            }
        }
        #endregion // Template
        

        /// <summary>
        /// Gets the edit command url.
        /// </summary>
        /// <param name="itemId">The item id.</param>
        /// <returns>The requested url.</returns>
        protected virtual string GetEditCommand(Guid itemId)
        {
            return this.CreateHostViewCommand<WikiEditView>(null, itemId.ToString());
        }

        /// <summary>
        /// Gets the command url to this page.
        /// </summary>
        /// <returns></returns>
        protected virtual string GetListCommand()
        {
            // No item ID is passed, because the list view is not tied to one wiki.
            return CreateHostViewCommand<WikiItemListView>(null, null);
        }


        /// <summary>
        /// Gets the preview command url .
        /// </summary>
        /// <param name="itemId">The item id.</param>
        /// <returns>The requested url.</returns>
        protected virtual string GetPreviewCommand(Guid itemId)
        {
            return this.CreateHostViewCommand<WikiPreviewView>(null, itemId.ToString());
        }

        /// <summary>
        /// Gets the edit view command for specific item.
        /// </summary>
        /// <param name="id">The wiki id.</param>
        /// <returns>The requested url.</returns>
        public virtual string GetPermissionsItemCommand(Guid id)
        {
            return CreateHostViewCommand<WikiPermissionsView>(null, id.ToString());
        }

        /// <summary>
        /// Reads through to Host on each access; nothing is cached in this view.
        /// </summary>
        public WikiManager WikiManager
        {
            get { return Host.WikiManager; }
        }

        protected override void InitializeControls(System.Web.UI.Control viewContainer)
        {
            base.InitializeControls(viewContainer);

            // Set before the wiki lookup, so the back link works even when the wiki cannot be
            // loaded.
            if (BackButton1 != null)
            {
                BackButton1.NavigateUrl = this.GetListCommand();
            }

            // An empty ParentId, or the ID of no wiki, leaves wiki null; then only the back link
            // is set.
            IWiki wiki = null;
            if (base.ParentId != Guid.Empty)
            {
                wiki = this.WikiManager.GetWiki(this.ParentId);
            }
            if (wiki == null)
                return;

            // Both helpers dereference the wiki; the early return above guarantees it is not null
            // here.
            this.SetContentEditForm(wiki);
            this.SetContentPreview(wiki);

        }

        private void SetContentEditForm(IWiki wiki)
        {
            // Each right gets its own GetPermission(wiki) call and its own CheckDemand.
            bool hasModifyPermission = this.WikiManager.GetPermission(wiki).CheckDemand(CrudRights.Modify);
            bool hasChangePermissionsPermission = this.WikiManager.GetPermission(wiki).CheckDemand(CrudRights.ChangePermissions);
            // Tab positions are fixed by the template: 0 is preview, 1 is edit and 2 is
            // permissions, matching the NavigateUrl assignments below.
            if (TabStrip != null)
            {
                RadTabStrip tabStrip = TabStrip;

                // hide not allowed:
                if (!hasModifyPermission)
                    tabStrip.Tabs[1].Visible = false;
                // A user with Modify but without ChangePermissions sees preview and edit; a user
                // with neither sees only the preview tab.
                if (!hasChangePermissionsPermission)
                    tabStrip.Tabs[2].Visible = false;

                // Preview is this view, so tab 0 is the one shown as selected.
                tabStrip.SelectedIndex = 0;
                tabStrip.AutoPostBack = true;

                // All three tabs get URLs for the same ParentId, hidden ones included, so making a
                // tab visible needs only its Visible flag.
                tabStrip.Tabs[0].NavigateUrl = this.GetPreviewCommand(this.ParentId);
                tabStrip.Tabs[1].NavigateUrl = this.GetEditCommand(this.ParentId);
                tabStrip.Tabs[2].NavigateUrl = this.GetPermissionsItemCommand(this.ParentId);
            }
        }

        private void SetContentPreview(IWiki wiki)
        {
            // Checked again here, apart from the tab check; both edit links share this flag and
            // the same edit URL.
            bool hasModifyPermission = Host.WikiManager.GetPermission(wiki).CheckDemand(CrudRights.Modify);

            if (EditCommand1 != null)
            {
                EditCommand1.Visible = hasModifyPermission;
                EditCommand1.NavigateUrl = GetEditCommand(ParentId);
            }

            if (EditCommand2 != null)
            {
                EditCommand2.Visible = hasModifyPermission;
                EditCommand2.NavigateUrl = GetEditCommand(ParentId);
            }


            if (ViewFaqSection != null)
            {
                // Global personalization value with true as the fallback; it alone decides whether
                // the FAQ column is visible.
                bool show = Telerik.Personalization.PersonalizationManager.DefaultInstance.GetGlobalValue<bool>("showFaq", true);
                ViewFaqSection.Visible = show;
                // The work area gets the extra class only when the FAQ is hidden and the provider
                // does not allow localization; both conditions must hold.
                if (!show && !Host.Manager.Provider.AllowLocalization && WorkAreaSection != null)
                {
                    // A null or empty class becomes empty before appending, so "workArea" turns
                    // into "workArea noInfoColumn" and an empty class into " noInfoColumn"; the
                    // Contains check keeps the class from being added twice if it is already
                    // there.
                    string classValue = WorkAreaSection.Attributes["class"];
                    if (String.IsNullOrEmpty(classValue))
                        classValue = String.Empty;
                    if (!classValue.Contains("noInfoColumn"))
                        classValue += " noInfoColumn";
                    WorkAreaSection.Attributes["class"] = classValue;
                }
            }
            this.ShowWikiProperties(wiki);
        }

        /// <summary>
        /// Name and description are written without a null check on their controls; owner, created
        /// time and page count are each written only when the template contains that control.
        /// </summary>
        protected virtual void ShowWikiProperties(IWiki wiki)
        {
            WikiName.Text = wiki.Name;
            WikiDescription.Text = wiki.Description;

            if (WikiOwner != null)
                WikiOwner.Text = wiki.Owner;

            if (WikiCreated != null)
                WikiCreated.Text = wiki.Created.ToString("dd MMM yyyy, hh:mm:tt");

            if (WikiContentsCount != null)
            {
                // Counts through the manager's content store by wiki ID, once each time the
                // controls are initialized.
                int count = this.WikiManager.Content.ContentCount(wiki.ID);
                WikiContentsCount.Text = count.ToString();
            }
        }

        #region Controls

        /// <summary>
        /// Each control property below looks its control up by ID on every access instead of
        /// caching it; controls fetched with false may be absent from a custom template, and their
        /// callers check for null.
        /// </summary>
        protected virtual HyperLink BackButton1
        {
            get
            {
                return Container.GetControl<HyperLink>("BackButton1", false);
            }
        }

        protected virtual RadTabStrip TabStrip
        {
            get
            {
                return Container.GetControl<RadTabStrip>("tabStrip", false);
            }
        }

        protected virtual HyperLink EditCommand1
        {
            get
            {
                return Container.GetControl<HyperLink>("EditCommand1", false);
            }
        }

        protected virtual HyperLink EditCommand2
        {
            get
            {
                return Container.GetControl<HyperLink>("EditCommand2", false);
            }
        }

        protected virtual HtmlGenericControl ViewFaqSection
        {
            get
            { 
                return Container.GetControl<HtmlGenericControl>("divViewFaq", true); 
            }
        }

        protected virtual HtmlGenericControl WorkAreaSection
        {
            get
            { 
                return Container.GetControl<HtmlGenericControl>("divWorkArea", true); 
            }
        }

        protected virtual ITextControl WikiName
        {
            get
            {
                return Container.GetControl<ITextControl>("wikiName", true);
            }
        }

        protected virtual ITextControl WikiDescription
        {
            get
            {
                return Container.GetControl<ITextControl>("wikiDescription", true);
            }
        }

        protected virtual ITextControl WikiOwner
        {
            get
            {
                return Container.GetControl<ITextControl>("wikiOwner", false);
            }
        }

        protected virtual ITextControl WikiCreated
        {
            get
            {
                return Container.GetControl<ITextControl>("wikiCreated", false);
            }
        }

        protected virtual ITextControl WikiContentsCount
        {
            get
            {
                return Container.GetControl<ITextControl>("wikiContentsCount", false);
            }
        }


        #endregion

    }
}
