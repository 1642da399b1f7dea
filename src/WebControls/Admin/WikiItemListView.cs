/*
 * Shows the admin grid of wikis. InitializeControls first redirects to the new-wiki view when the
 * query string asks for insert. Otherwise it builds a paging ObjectDataSource that runs against
 * the host's WikiManager, binds the RadGrid to it and wires the grid events. Each bound row gets a
 * name link, a trimmed description and a delete button whose visibility depends on that wiki's
 * rights. After binding, either the grid or the empty panel is shown. A Delete command checks the
 * right again before it deletes and reloads the page, and both create links are hidden when the
 * module-level Create right is missing.
 */
namespace Telerik.Wiki.WebControls.Admin
{
    using System;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Telerik.Cms.Web.UI;
    using Telerik.Security.Permissions;
    using Telerik.Web.UI;

    using Resources;
    
    /// <summary>
    /// Admin list of wikis, paged through an ObjectDataSource bound to the grid, with
    /// create and delete controls shown only to users holding the matching rights.
    /// </summary>
    public class WikiItemListView : ViewModeControl<WikiItemsView>
    {
        /// <summary>
        /// GetWikiDescription cuts any description longer than this many characters.
        /// </summary>
        protected const int MaxDescriptionLength = 50;

        /// <summary>
        /// Returned by LayoutTemplateName. It is the same path as the one named in the attribute on
        /// LayoutTemplatePath.
        /// </summary>
        private const string layoutTemplateName = "Telerik.Wiki.Resources.ControlTemplates.Backend.WikiItemsList.ascx";

        /// <summary>
        /// Overridden only to carry the template attribute; the getter and setter pass straight
        /// through to the base.
        /// </summary>
        [WebSysTemplate(
            "Telerik.Wiki.Resources.ControlTemplates.Backend.WikiItemsList.ascx",
            "WikiItemListView_Template_Desc",
            "/Wiki/", false, "2009-07-31")]
        public override string LayoutTemplatePath
        {
            get
            {
                return base.LayoutTemplatePath;
            }
            set
            {
                base.LayoutTemplatePath = value;
            }
        }

        protected override string LayoutTemplateName
        {
            get { return layoutTemplateName; }
        }

        /// <summary>
        /// Comes from the host view. DataSource_ObjectCreating also hands this instance to the data
        /// source.
        /// </summary>
        public WikiManager WikiManager
        {
            get { return Host.WikiManager; }
        }

        protected override void InitializeControls(Control viewContainer)
        {
            base.InitializeControls(viewContainer);

            // Response.Redirect with one argument ends the response, so none of the setup below
            // runs for an insert request.
            if (this.Page.Request.QueryString["Param"] == "insert")
            {
                this.Context.Response.Redirect(this.GetNewItemCommand());
            }

            // The grid's paging reaches GetWikis through the from, max and sortExp parameters, and
            // the total comes from SelectCount. With a page size of 10, the third page asks for
            // from 20 and max 10.
            ObjectDataSource dataSource = new ObjectDataSource
                                              {
                                                  ID = "WikiDataSource",
                                                  TypeName = "Telerik.Wiki.WikiManager",
                                                  SelectMethod = "GetWikis",
                                                  MaximumRowsParameterName = "max",
                                                  StartRowIndexParameterName = "from",
                                                  SortParameterName = "sortExp",
                                                  SelectCountMethod = "SelectCount",
                                                  EnablePaging = true,
                                                  DataObjectTypeName = "Telerik.Wiki.IWiki"
                                              };
            // Without this handler the data source would build its own WikiManager. The handler
            // makes it call the host's instance instead.
            dataSource.ObjectCreating += this.DataSource_ObjectCreating;
            this.Container.Controls.Add(dataSource);

            // Keying rows on ID lets WikiList_ItemCommand read each row's Guid from DataKeyValues.
            this.WikiList.DataSourceID = dataSource.ID;
            this.WikiList.MasterTableView.DataKeyNames = new[] { "ID" };

            this.WikiList.DataBound += this.WikiList_DataBound;
            this.WikiList.ItemDataBound += this.WikiList_ItemDataBound;
            this.WikiList.ItemCommand += this.WikiList_ItemCommand;

            // The create button and the empty-state link share one URL to the new-wiki view.
            string newPageUrl = this.GetNewItemCommand();
            this.CreateNewButton.NavigateUrl = newPageUrl;
            this.CreateNewEmpty.NavigateUrl = newPageUrl;

            // This runs after the URLs are set and can only hide the links, never show them.
            this.EnsureUIPermissions();
        }

        /// <summary>
        /// Handles a row's Delete command. It looks up the row's Guid, loads that wiki and checks
        /// the Delete right against it. If the check passes, it deletes the wiki and redirects to
        /// the same URL so the grid reloads without it. If the check fails, nothing happens and no
        /// message is shown.
        /// </summary>
        protected void WikiList_ItemCommand(object source, GridCommandEventArgs e)
        {
            if (e.CommandName == "Delete")
            {
                // ItemIndex indexes DataKeyValues, which holds the IDs only because DataKeyNames
                // was set in InitializeControls.
                Guid id = (Guid)this.WikiList.MasterTableView.DataKeyValues[e.Item.ItemIndex]["ID"];
                IWiki wiki = this.WikiManager.GetWiki(id);

                // The button is hidden without this right, but the check is repeated here when the
                // postback command is handled.
                bool hasPermission = this.WikiManager.GetPermission(wiki).CheckDemand(CrudRights.Delete);
                if (hasPermission)
                {
                    this.WikiManager.DeleteWiki(id);
                    this.Page.Response.Redirect(this.Page.Request.RawUrl);
                }
            }
        }

        /// <summary>
        /// Only Item and AlternatingItem rows are filled; header, footer and pager rows pass
        /// through untouched. A row whose data item is not an IWiki is left as the template made
        /// it.
        /// </summary>
        protected void WikiList_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item.ItemType == GridItemType.Item || e.Item.ItemType == GridItemType.AlternatingItem)
            {
                IWiki wiki = e.Item.DataItem as IWiki;
                if (wiki == null)
                {
                    return;
                }

                IButtonControl deleteButton = e.Item.FindControl("deleteButton") as IButtonControl;
                // Delete is decided per wiki, because the permission comes from that wiki rather
                // than from the module as a whole.
                bool deleteAllowed = this.WikiManager.GetPermission(wiki).CheckDemand(CrudRights.Delete);

                if (deleteButton != null)
                {
                    ((Control)deleteButton).Visible = deleteAllowed;
                    // The button carries the wiki ID, although WikiList_ItemCommand reads the ID
                    // from the data keys instead.
                    deleteButton.CommandArgument = wiki.ID.ToString();
                }

                HyperLink nameLink = e.Item.FindControl("name") as HyperLink;
                if (nameLink != null)
                {
                    nameLink.Text = wiki.Name;
                    // The name opens the preview view for this wiki.
                    nameLink.NavigateUrl = this.GetPreviewItemCommand(wiki.ID);
                }

                //Just set the Description
                ITextControl description = e.Item.FindControl("description") as ITextControl;
                if (description != null)
                {
                    description.Text = this.GetWikiDescription(wiki);
                }
            }
        }

        /// <summary>
        /// Runs after binding, when DataKeyValues holds the keys of the rows just bound.
        /// </summary>
        protected void WikiList_DataBound(object sender, EventArgs e)
        {
            this.ShowWikiList();
        }

        /// <summary>
        /// ObjectDataSource uses ObjectInstance when it is set, so GetWikis and SelectCount run on
        /// the host's manager.
        /// </summary>
        private void DataSource_ObjectCreating(object sender, ObjectDataSourceEventArgs e)
        {
            e.ObjectInstance = this.WikiManager;
        }

        /// <summary>
        /// Emptiness is judged by the number of keys on the current page. Zero rows shows
        /// EmptyWindow and hides the grid; any rows do the reverse.
        /// </summary>
        protected void ShowWikiList()
        {
            bool noData = this.WikiList.MasterTableView.DataKeyValues.Count == 0;
            this.EmptyWindow.Visible = noData;
            this.WikiList.Visible = !noData;            
        }

        /// <summary>
        /// Checks the Create right at module level. Without it, both create links are hidden; with
        /// it, their visibility stays as the template sets it.
        /// </summary>
        protected virtual void EnsureUIPermissions()
        {
            bool hasPermission = this.CheckPermission(CrudRights.Create);
            if (!hasPermission)
            {
                if (this.CreateNewButton != null)
                {
                    this.CreateNewButton.Visible = false;
                }

                if (this.CreateNewEmpty != null)
                {
                    this.CreateNewEmpty.Visible = false;
                }
            }
        }

        /// <summary>
        /// Example: a 70-character description comes back as its first 50 characters followed by an
        /// HTML ellipsis entity, while one of exactly 50 characters comes back whole.
        /// </summary>
        protected virtual string GetWikiDescription(IWiki wiki)
        {
            // A null Description would throw here, so each wiki is expected to carry at least an
            // empty string.
            if (wiki.Description.Length <= MaxDescriptionLength)
            {
                return wiki.Description;
            }

            return string.Format("{0}&hellip;", wiki.Description.Substring(0, MaxDescriptionLength));
        }

        /// <summary>
        /// Builds a host view command URL to WikiPreviewView with the wiki ID as its argument. The
        /// edit and permissions commands follow the same pattern, and the new-item command passes
        /// no ID.
        /// </summary>
        public virtual string GetPreviewItemCommand(Guid id)
        {
            return this.CreateHostViewCommand<WikiPreviewView>(null, id.ToString());
        }

        public virtual string GetEditItemCommand(Guid id)
        {
            return this.CreateHostViewCommand<WikiEditView>(null, id.ToString());
        }

        protected virtual string GetNewItemCommand()
        {
            return this.CreateHostViewCommand<WikiNewView>(null, null);
        }
        
        public virtual string GetPermissionsItemCommand(Guid id)
        {
            return this.CreateHostViewCommand<WikiPermissionsView>(null, id.ToString());
        }

        /// <summary>
        /// Checks the right at module level through the host's manager, not against one wiki.
        /// </summary>
        protected bool CheckPermission(int right)
        {
            // Uses the GetPermission overload that takes a right, unlike the per-wiki
            // GetPermission(wiki) used for Delete.
            return Host.WikiManager.GetPermission(right).CheckDemand();
        }

        /// <summary>
        /// Found by ID in the layout template's container each time it is read, as are the other
        /// template controls below.
        /// </summary>
        protected virtual RadGrid WikiList
        {
            get { return this.Container.GetControl<RadGrid>("WikiList", true); }
        }

        protected virtual Control EmptyWindow
        {
            get { return this.Container.GetControl<Control>("emptyWindow", true); }
        }

        protected virtual HyperLink CreateNewButton
        {
            get { return this.Container.GetControl<HyperLink>("createNewButton", true); }
        }

        protected virtual HyperLink CreateNewEmpty
        {
            get { return this.Container.GetControl<HyperLink>("createNewEmpty", true); }
        }
    }
}
