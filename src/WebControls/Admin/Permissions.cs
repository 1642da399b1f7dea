namespace Telerik.Wiki.WebControls.Admin
{
	using System;
	using System.ComponentModel;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using Telerik.Cms.Engine;
	using Telerik.Cms.Web.UI;
	using Telerik.Security;
	using Telerik.Security.Permissions;
	using Telerik.Wiki.Security;

	/// <summary>
	/// Wiki permissions view control.
	/// </summary>
	public class PermissionsView : ViewModeControl<WikiControlPanel>
	{
		/// <summary>
		/// Default control template name.
		/// </summary>
		public const string PermissionsTemplateName = "Telerik.Wiki.Resources.ControlTemplates.Backend.PermissionsView.ascx";

		/// <summary>
		/// Localization file path.
		/// </summary>
		public const string PermissionsLocalizationFile = "Telerik.Wiki.Resources.Messages.resx";

		private string layoutTemplatePath;
		private string message;
		private Telerik.Cms.Web.UI.MessageMode messageMode;

		/// <summary>
		/// Returns the file name of the layout template used.
		/// </summary>
		/// <value></value>
		protected override string LayoutTemplateName
		{
			get
			{
				return PermissionsTemplateName;
			}
		}

		/// <summary>
		/// Gets or sets the path to the layout template used.
		/// </summary>
		/// <value></value>
		[WebSysTemplate(PermissionsTemplateName, "PermissionsView_Template_Desc", "/Wiki/", false, "2009-07-31")]
		public override string LayoutTemplatePath
		{
			get
			{
				return this.layoutTemplatePath;
			}

			set
			{
				this.layoutTemplatePath = value;
			}
		}

		/// <summary>
		/// Gets the permission set.
		/// </summary>
		/// <value>The permission set.</value>
		protected virtual PermissionSet PermSet
		{
			get
			{
				return this.Container.GetControl<PermissionSet>("PermissionSet1", true);
			}
		}

		/// <summary>
		/// Gets the message control.
		/// </summary>
		/// <value>The message control.</value>
		protected virtual MessageControl MessageControl
		{
			get
			{
				return this.Container.GetControl<MessageControl>("message", true);
			}
		}

		/// <summary>
		/// Gets a string that uniquely identifies the layout template.
		/// </summary>
		/// <value></value>
		protected override string AdditionalTemplateKey
		{
			get
			{
				return Host.Manager.Provider.Name;
			}
		}

		/// <summary>
		/// Initializes the controls current view child controls.
		/// </summary>
		/// <param name="viewContainer">This views child container.</param>
		protected override void InitializeControls(System.Web.UI.Control viewContainer)
		{
			base.InitializeControls(viewContainer);

			// The edit right is checked once, when the controls are built; without it the
			// permission grid is shown read-only.
			WikiGlobalPermission permission = this.GetPermission(CrudRights.ChangePermissions);

			// The Updating handler is attached before the item is bound, so that every save goes
			// through the server-side check.
			PermSet.Updating += new System.ComponentModel.CancelEventHandler(this.PermSet_Updating);
			PermSet.Item = GetPermissions();
			
			// Disabling the grid only hides editing; PermSet_Updating still demands the right on
			// every save.
			PermSet.Enabled = permission.CheckDemand();
		}

		/// <summary>
		/// Raises the <see cref="E:PreRender"/> event.
		/// </summary>
		/// <param name="e">The <see cref="T:System.EventArgs"/> object that contains the event data.</param>
		protected override void OnPreRender(EventArgs e)
		{
			// The message is applied late because it is set during the postback event, after the
			// controls were built. Container is checked in case the template never loaded.
			if (!string.IsNullOrEmpty(this.message) && this.Container != null)
			{
				this.MessageControl.Message = this.message;
				this.MessageControl.Mode = this.messageMode;
			}

			base.OnPreRender(e);
		}

		/// <summary>
		/// Gets the permissions collection.
		/// </summary>
		/// <returns>A value of wiki global permissions collection.</returns>
		protected virtual WikiGlobalPermissions GetPermissions()
		{
			return this.Host.WikiManager.Permissions;
		}

		/// <summary>
		/// Gets the wiki global permission object.
		/// </summary>
		/// <returns>A value of wiki global permission object.</returns>
		protected virtual WikiGlobalPermission GetPermission()
		{
			return this.Host.WikiManager.GetPermission();
		}

		/// <summary>
		/// Gets the wiki global permission object.
		/// </summary>
		/// <param name="requestRights">The request rights.</param>
		/// <returns>A value of wiki global permission object.</returns>
		protected virtual WikiGlobalPermission GetPermission(int requestRights)
		{
			return this.Host.WikiManager.GetPermission(requestRights);
		}

		/// <summary>
		/// Handles the Updating event of the PermSet control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
		protected void PermSet_Updating(object sender, CancelEventArgs e)
		{
			// The demand runs against the item the grid is editing, so a posted change without
			// ChangePermissions throws and the save is not done.
			WikiGlobalPermission perm = new WikiGlobalPermission((WikiGlobalPermissions)this.PermSet.Item, CrudRights.ChangePermissions);
			perm.Demand();

			// The confirmation is stored here and shown in OnPreRender.
			this.message = Telerik.Wiki.Resources.Messages.PermissionsSavedS;
		}
	}

	/// <summary>
	/// Comments edit control.
	/// </summary>
	public class WikiCommentsEditView : Telerik.Cms.Engine.WebControls.Admin.CommentsEdit<WikiCommentsView>
	{
		private const string wikiCommentsEditTemplateName = "Telerik.Wiki.Resources.ControlTemplates.Backend.WikiCommentsEditView.ascx";

		/// <summary>
		/// Initializes the controls current view child controls.
		/// </summary>
		/// <param name="viewContainer">This views child container.</param>
		protected override void InitializeControls(System.Web.UI.Control viewContainer)
		{
			base.InitializeControls(viewContainer);

			// The label is copied from the parent link after the base class has set it up.
			ParentItem.Text = this.ParentLink.Text;
		}

		/// <summary>
		/// Gets the cancel command.
		/// </summary>
		/// <returns>A command to cancel current view changes.</returns>
		protected override string GetCancelCommand()
		{
			return this.CreateRootViewCommand(typeof(WikiControlPanel), typeof(WikiCommentsView));
		}

		/// <summary>
		/// Redirects the on save.
		/// </summary>
		/// <param name="message">The message.</param>
		protected override void RedirectOnSave(string message)
		{
			// Redirect to list comments view.
			this.NavigateHostCommand<WikiCommentsListView>(null, message);
		}

		/// <summary>
		/// Gets the parent item.
		/// </summary>
		/// <value>The parent item.</value>
		protected virtual ITextControl ParentItem
		{
			get
			{
				return this.Container.GetControl<ITextControl>("parentItem", true);
			}
		}

		/// <summary>
		/// Gets the backend layout template name.
		/// </summary>
		/// <value></value>
		protected override string LayoutTemplateName
		{
			get
			{
				return wikiCommentsEditTemplateName;
			}
		}

		/// <summary>
		/// Gets or sets the path to the layout template used.
		/// </summary>
		/// <value></value>
		[WebSysTemplate(wikiCommentsEditTemplateName, "WikiCommentsEditView_Template_Desc", "/Wiki/", false, "2009-07-31")]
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
	}

	/// <summary>
	/// Comments list control.
	/// </summary>
	public class WikiCommentsListView : Telerik.Cms.Engine.WebControls.Admin.CommentsList<WikiCommentsView>
	{
		private const string wikiCommentsListViewTemplateName = "Telerik.Wiki.Resources.ControlTemplates.Backend.WikiCommentsListView.ascx";

		/// <summary>
		/// Gets the edit comment command.
		/// </summary>
		/// <param name="commentId">The comment id.</param>
		/// <returns>A command to edit a comment.</returns>
		protected override string GetEditCommentCommand(string commentId)
		{
			return this.CreateHostViewCommand<WikiCommentsEditView>(commentId);
		}

		/// <summary>
		/// Gets the backend layout template name.
		/// </summary>
		/// <value></value>
		protected override string LayoutTemplateName
		{
			get
			{
				return wikiCommentsListViewTemplateName;
			}
		}

		/// <summary>
		/// Gets or sets the path to the layout template used.
		/// </summary>
		/// <value></value>
		[WebSysTemplate(wikiCommentsListViewTemplateName, "WikiCommentsListView_Template_Desc", "/Wiki/", false, "2009-07-31")]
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

		/// <summary>
		/// Initializes the controls current view child controls.
		/// </summary>
		/// <param name="viewContainer">This views child container.</param>
		protected override void InitializeControls(System.Web.UI.Control viewContainer)
		{
			base.InitializeControls(viewContainer);

			// The handler is added after the base has set up the grid, so it runs for each bound
			// row.
			base.CommentsGrid.RowDataBound += new System.Web.UI.WebControls.GridViewRowEventHandler(this.CommentsGrid_RowDataBound);

			// Each right is checked once per page; the bulk buttons and the grid columns follow
			// them.
			bool canDelete = this.Host.Host.WikiManager.GetPermission().CheckDemand(CrudRights.Delete);
			bool canModify = this.Host.Host.WikiManager.GetPermission().CheckDemand(CrudRights.Modify);
			
			this.DeleteBulk.Visible = canDelete;
			this.MakeVisibleBulk.Visible = this.HideBulk.Visible = this.ReportAsSpam.Visible = canModify;
			
			// The column positions must match the grid in the template: column 0 is tied to Modify
			// and column 1 to Delete.
			this.CommentsGrid.Columns[1].Visible = canDelete;
			this.CommentsGrid.Columns[0].Visible = canModify;
		}

		private void CommentsGrid_RowDataBound(object sender, System.Web.UI.WebControls.GridViewRowEventArgs e)
		{
			if (e.Row.RowType == System.Web.UI.WebControls.DataControlRowType.DataRow)
			{
				// The comment is loaded again by the row's data key to get its parent item; a
				// missing comment leaves the link as it is.
				Telerik.Cms.Engine.IComment comment = this.Host.Manager.GetComment((Guid)((System.Web.UI.WebControls.GridView)sender).DataKeys[e.Row.RowIndex].Value);

				if (comment != null)
				{
					ITextControl itemLink = e.Row.FindControl("parentItem") as ITextControl;

					if (itemLink != null && comment.Parent != null)
					{
						object metaData = comment.Parent.GetMetaData(this.Host.Manager.Provider.DefaultMetaField);

						// The parent's default meta field is shown as the link text; when it is
						// null a generic label is used.
						itemLink.Text = (metaData == null) ? Telerik.Wiki.Resources.Messages.ParentItem : metaData.ToString();
					}
				}

				HtmlGenericControl emHide = e.Row.FindControl("emHide") as HtmlGenericControl;

				if (emHide != null)
				{
					// The hide marker appears only to users who hold both the View and the Modify
					// right.
					emHide.Visible = this.Host.Host.WikiManager.GetPermission().CheckDemand(CrudRights.View)
						&& this.Host.Host.WikiManager.GetPermission().CheckDemand(CrudRights.Modify);
				}
			}
		}
	}
	
	/// <summary>
	/// Comments browse view control.
	/// </summary>
	public class WikiCommentsView : Telerik.Cms.Engine.WebControls.Admin.CommentsView<WikiControlPanel>
	{
		/// <summary>
		/// Creates the views associated with this control.
		/// </summary>
		protected override void CreateViews()
		{
			// The list view is added first, so it is the default view of the comments panel.
			this.AddView<WikiCommentsListView>();
			this.AddView<WikiCommentsEditView>();
			this.AddView<Telerik.Cms.Engine.WebControls.Admin.CommentsPreview<WikiCommentsView>>();
		}
	}
}
