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
    /// Back-office view of one wiki's permissions, with tabs leading to its preview and edit views.
    /// </summary>
    public class WikiPermissionsView : ViewModeControl<WikiItemsView>
    {
        #region Ascx template registration

        /// <summary>
        /// The name of the embedded ascx  template.
        /// </summary>
        public const string PermissionsTemplateName = "Telerik.Wiki.Resources.ControlTemplates.Backend.WikiPermissionsView.ascx";


        /// <summary>
        /// Localization file name.
        /// </summary>
        public const string PermissionsLocalizationFile = "Telerik.Wiki.Resources.Messages.resx";

        #endregion // Ascx template registration

        /// <summary>
        /// Cached on first read of Wiki, so one request looks the wiki up only once for the
        /// permission checks.
        /// </summary>
        private IWiki wiki;

        protected override string LayoutTemplateName
        {
            get { return PermissionsTemplateName; }
        }

        /// <summary>
        /// Gets or sets the path to an .ascx file that is 
        /// used as a layout template for this control.
        /// </summary>
        [WebSysTemplate(
             PermissionsTemplateName,
             "WikiPermissionsView_Template_Desc",
             "/Wiki/",
             false, "2009-07-31")]
        public override string LayoutTemplatePath
        {
            get{return base.LayoutTemplatePath;}
            set{base.LayoutTemplatePath = value;}
        }



        #region Public Methods

            /// <summary>
            /// Goes through the host's manager, so this view reads from the same provider the host
            /// uses.
            /// </summary>
            protected WikiManager WikiManager
            {
                get { return base.Host.WikiManager; }
            }

            protected IWiki Wiki
            {
                get
                {

                    // A null wiki is fetched again on every read, so a lookup that finds nothing
                    // is repeated each time.
                    if (wiki == null)
                        wiki = this.WikiManager.GetWiki(base.ParentId);

                    return wiki;
                }
            }

            /// <summary>
            /// Gets the edit command url.
            /// </summary>
            /// <param name="itemId">The item id.</param>
            /// <returns>The requested url.</returns>
            protected virtual string GetEditCommand(Guid itemId)
            {
                // The item id travels as the view's parameter, so the edit view opens on this same
                // wiki.
                return this.CreateHostViewCommand<WikiEditView>(null, itemId.ToString());
            }

            /// <summary>
            /// Gets the command url to this page.
            /// </summary>
            /// <returns></returns>
            protected virtual string GetListCommand()
            {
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
                // Points back at this view for the given id; the tab strip uses it to mark the
                // Permissions tab.
                return CreateHostViewCommand<WikiPermissionsView>(null, id.ToString());
            }


    #endregion // Public methods

        #region Controls

        /// <summary>
        /// Required control: a template without a "PermissionSet" control fails here rather than
        /// later in OnLoad.
        /// </summary>
        protected virtual Telerik.Cms.Web.UI.PermissionSet PermSet
        {
            get { return this.Container.GetControl<Telerik.Cms.Web.UI.PermissionSet>("PermissionSet", true); }
        }


        /// <summary>
        /// Optional control; a template may leave out the tab strip and the tab setup is then
        /// skipped.
        /// </summary>
        protected virtual RadTabStrip TabStrip
        {
            get
            {
                return Container.GetControl<RadTabStrip>("tabStrip", false);
            }
        }

        protected virtual HyperLink BackButton1
        {
            get
            {
                return Container.GetControl<HyperLink>("BackButton1", false);
            }
        }

        #endregion


        /// <summary>
        /// Templates are cached per provider name, so two providers never share a built template.
        /// </summary>
        protected override string AdditionalTemplateKey
        {
            get
            {
                return this.Host.Manager.Provider.Name;
            }
        }

        /// <summary>
        /// Initializes the view controls.
        /// </summary>
        /// <param name="viewContainer">Container control.</param>
        protected override void InitializeControls(System.Web.UI.Control viewContainer)
        {
            base.InitializeControls(viewContainer);

            // Checked against the wiki's restricted permission, not the raw permission set shown
            // below.
            bool hasModifyPermission = this.GetPermission(SecurityPermissions.CrudRights.Modify).CheckDemand();

            if (TabStrip != null)
            {
                RadTabStrip tabStrip = TabStrip;

                // The tab indexes are fixed: 0 is Preview, 1 is Edit, 2 is Permissions. A template
                // with fewer than three tabs throws here.
                if (!hasModifyPermission)
                    tabStrip.Tabs[1].Visible = false;

                // Index 2 marks this view's own tab as current.
                tabStrip.SelectedIndex = 2;
                // AutoPostBack is turned on so that a tab click reaches the server and follows the
                // tab's NavigateUrl.
                tabStrip.AutoPostBack = true;

                tabStrip.Tabs[0].NavigateUrl = this.GetPreviewCommand(this.ParentId);
                tabStrip.Tabs[1].NavigateUrl = this.GetEditCommand(this.ParentId);
                tabStrip.Tabs[2].NavigateUrl = this.GetPermissionsItemCommand(this.ParentId);
            }

            if (BackButton1 != null)
            {
                BackButton1.NavigateUrl = this.GetListCommand();
            }
        }


        /// <summary>
        /// EnsureChildControls must run before PermSet is read, because the control only exists
        /// once the template is built.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            EnsureChildControls();

            WikiItemPermission permission = this.GetPermission(SecurityPermissions.CrudRights.ChangePermissions);
            // Without ChangePermissions the editor is still shown but disabled, and no handlers or
            // data are attached.
            if ( permission.CheckDemand() )
            {
                this.PermSet.Changed += this.PermSet_Changed;
                this.PermSet.NeedDataSource += this.PermSet_NeedDataSource;
                // The permission set binds to a list, so the single permissions object is wrapped
                // in a one-element array.
                this.PermSet.DataSource = new Telerik.Wiki.Security.WikiItemPermissions[]{this.GetPermissions()};
                this.PermSet.DataBind();
            }
            else
            {
                this.PermSet.Enabled = false;
            }
        }

        /// <summary>
        /// Get the permission object that represents all permissions applied to the current item
        /// without the wiki restrictions.
        /// </summary>
        /// <returns>A collection of permission records.</returns>
        protected virtual WikiItemPermissions GetPermissions()
        {
            // Unlike GetPermission, this returns the full stored permissions for the wiki without
            // the wiki restrictions applied.
            return this.Host.WikiManager.GetPermissions( this.ParentId );
        }

        /// <summary>
        /// Get the wiki restricted permissions for the current user on the current item.
        /// </summary>
        /// <returns>A WikiItemPermission object.</returns>
        protected virtual WikiItemPermission GetPermission()
        {
            return this.WikiManager.GetPermission(this.Wiki);

        }

        /// <summary>
        /// Get the wiki restricted permissions for the current user on the current item.
        /// </summary>
        /// <param name="requestRights">rights that will be tested.</param>
        /// <returns>A WikiItemPermission object.</returns>
        protected virtual WikiItemPermission GetPermission(int requestRights)
        {
            return this.WikiManager.GetPermission(this.Wiki, requestRights);
        }


        protected void PermSet_NeedDataSource(object sender, SecuredObjectEventArgs e)
        {
            e.SecuredObject = this.GetPermissions();
        }

        /// <summary>
        /// Rebinds after a change so the grid shows the saved state instead of the posted values.
        /// </summary>
        protected void PermSet_Changed(object sender, EventArgs e)
        {
            this.PermSet.DataSource = new Telerik.Wiki.Security.WikiItemPermissions[] { this.GetPermissions() };
            this.PermSet.DataBind();
        }
    }
}
