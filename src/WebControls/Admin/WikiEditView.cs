namespace Telerik.Wiki.WebControls.Admin
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using Telerik.Cms.Engine;
	using Telerik.Cms.Web.UI;
	using Telerik.Personalization;
	using Telerik.Security.Permissions;
	using Telerik.Web.UI;

	/// <summary>
	/// Edit a wiki item control view.
	/// </summary>
	public class WikiEditView : ViewModeControl<WikiItemsView>
	{
		private const string layoutTemplateName = "Telerik.Wiki.Resources.ControlTemplates.Backend.WikiEditView.ascx";

		/// <summary>
		/// Gets or sets the path to the layout template used.
		/// </summary>
		/// <value></value>
		[WebSysTemplate(layoutTemplateName, "WikiEditView_EditTemplate_Desc", "/Wiki/", false, "2009-07-31")]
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
		/// Gets the backend layout template name.
		/// </summary>
		/// <value></value>
		protected override string LayoutTemplateName
		{
			get
			{
				return layoutTemplateName;
			}
		}

		/// <summary>
		/// Gets the list command.
		/// </summary>
		/// <returns>A command to return to the wiki list view.</returns>
		protected virtual string GetListCommand()
		{
			return this.CreateHostViewCommand<WikiItemListView>();
		}

		/// <summary>
		/// Gets the preview command.
		/// </summary>
		/// <param name="itemId">The item id.</param>
		/// <returns>A command to return to the wiki preview view.</returns>
		protected virtual string GetPreviewCommand(Guid itemId)
		{
			return this.CreateHostViewCommand<WikiPreviewView>(null, itemId.ToString());
		}

		/// <summary>
		/// Gets the edit command.
		/// </summary>
		/// <param name="itemId">The item id.</param>
		/// <returns>A command to return to the wiki edit view.</returns>
		protected virtual string GetEditCommand(Guid itemId)
		{
			return this.CreateHostViewCommand<WikiEditView>(null, itemId.ToString());
		}

		/// <summary>
		/// Gets the command to edit a wiki item permissions.
		/// </summary>
		/// <param name="id">The id of the wiki item to edit the permissions for.</param>
		/// <returns>A command.</returns>
		public virtual string GetPermissionsItemCommand(Guid id)
		{
			return base.CreateHostViewCommand<WikiPermissionsView>(null, id.ToString());
		}

		/// <summary>
		/// Checks the security permission for a given wiki and right.
		/// </summary>
		/// <param name="wiki">The wiki.</param>
		/// <param name="right">The crud right to check.</param>
		/// <returns>A value indicating whether the user has rights.</returns>
		protected bool CheckPermission(IWiki wiki, int right)
		{
			return this.WikiManager.GetPermission(wiki).CheckDemand(right);
		}

		/// <summary>
		/// Demands the permission for a given wiki and right.
		/// </summary>
		/// <param name="wiki">The wiki.</param>
		/// <param name="right">The right.</param>
		protected void DemandPermission(IWiki wiki, int right)
		{
			this.WikiManager.GetPermission(wiki, right).Demand();
		}

		/// <summary>
		/// Demands the permission for a given right.
		/// </summary>
		/// <param name="right">The right.</param>
		protected void DemandPermission(int right)
		{
			this.WikiManager.GetPermission(right).Demand();
		}

		/// <summary>
		/// Gets the wiki manager.
		/// </summary>
		/// <value>The wiki manager.</value>
		public WikiManager WikiManager
		{
			get
			{
				return this.Host.WikiManager;
			}
		}

		/// <summary>
		/// Initializes the controls current view child controls.
		/// </summary>
		/// <param name="viewContainer">This views child container.</param>
		protected override void InitializeControls(Control viewContainer)
		{
			base.InitializeControls(viewContainer);

			// All standard editable controls.
			SetContentEditForm();
			SetUpFaqSection();
		}

		#region Events

		/// <summary>
		/// Handles the Command event of the Button control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Web.UI.WebControls.CommandEventArgs"/> instance containing the event data.</param>
		protected void Button_Command(object sender, System.Web.UI.WebControls.CommandEventArgs e)
		{
			switch (e.CommandName)
			{
				case "Save":
					this.SaveContent();
					break;

				case "Cancel":
					this.CancelEditing();
					break;
			}
		}

		/// <summary>
		/// Handles the ServerValidate event of the NameValidator control.
		/// </summary>
		/// <param name="source">The source of the event.</param>
		/// <param name="args">The <see cref="System.Web.UI.WebControls.ServerValidateEventArgs"/> instance containing the event data.</param>
		protected virtual void NameValidator_ServerValidate(object source, System.Web.UI.WebControls.ServerValidateEventArgs args)
		{
			IWiki wiki = this.WikiManager.GetWiki(args.Value);

			// A name is free if no wiki has it, or if the wiki that has it is the one being
			// edited, so saving without a rename passes.
			args.IsValid = wiki == null || wiki.ID == this.ParentId;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets the wiki description control.
		/// </summary>
		/// <value>The wiki description control.</value>
		protected virtual IEditableTextControl WikiDescription
		{
			get
			{
				return this.Container.GetControl<IEditableTextControl>("Description", true);
			}
		}

		/// <summary>
		/// Gets the wiki name validator control.
		/// </summary>
		/// <value>The wiki name validator control.</value>
		protected virtual System.Web.UI.WebControls.CustomValidator NameValidator
		{
			get
			{
				return this.Container.GetControl<System.Web.UI.WebControls.CustomValidator>("nameValidator", true);
			}
		}

		/// <summary>
		/// Gets the back navigation button.
		/// </summary>
		/// <value>The back button.</value>
		protected virtual System.Web.UI.WebControls.HyperLink BackButton1
		{
			get
			{
				return this.Container.GetControl<System.Web.UI.WebControls.HyperLink>("BackButton1", false);
			}
		}

		/// <summary>
		/// Gets the cancel button 1.
		/// </summary>
		/// <value>The cancel button.</value>
		protected virtual System.Web.UI.WebControls.LinkButton CancelButton1
		{
			get
			{
				return this.Container.GetControl<System.Web.UI.WebControls.LinkButton>("CancelButton1", true);
			}
		}
		
		/// <summary>
		/// Gets the cancel button 2.
		/// </summary>
		/// <value>The cancel button.</value>
		protected virtual System.Web.UI.WebControls.LinkButton CancelButton2
		{
			get
			{
				return this.Container.GetControl<System.Web.UI.WebControls.LinkButton>("CancelButton2", false);
			}
		}
		
		/// <summary>
		/// Gets the save button 1.
		/// </summary>
		/// <value>The save button.</value>
		protected virtual System.Web.UI.WebControls.IButtonControl SaveButton1
		{
			get
			{
				return this.Container.GetControl<System.Web.UI.WebControls.IButtonControl>("SaveButton1", true);
			}
		}
		
		/// <summary>
		/// Gets the save button 2.
		/// </summary>
		/// <value>The save button.</value>
		protected virtual System.Web.UI.WebControls.IButtonControl SaveButton2
		{
			get
			{
				return this.Container.GetControl<System.Web.UI.WebControls.IButtonControl>("SaveButton2", false);
			}
		}
		
		/// <summary>
		/// Gets the tab strip control.
		/// </summary>
		/// <value>The tab strip control.</value>
		protected virtual RadTabStrip TabStrip
		{
			get
			{
				return this.Container.GetControl<RadTabStrip>("tabStrip", false);
			}
		}
		
		/// <summary>
		/// Gets the wiki name control.
		/// </summary>
		/// <value>The wiki name control.</value>
		protected virtual IEditableTextControl WikiName
		{
			get
			{
				return this.Container.GetControl<IEditableTextControl>("Name", true);
			}
		}

		/// <summary>
		/// Gets the FAQ section control.
		/// </summary>
		/// <value>The FAQ section.</value>
		protected virtual HtmlGenericControl FaqSection
		{
			get
			{
				return this.Container.GetControl<HtmlGenericControl>("divEditFaq", true);
			}
		}

		/// <summary>
		/// Gets the work area section.
		/// </summary>
		/// <value>The work area section.</value>
		protected virtual HtmlGenericControl WorkAreaSection
		{
			get
			{
				return this.Container.GetControl<HtmlGenericControl>("divWorkArea", true);
			}
		}
		#endregion

		#region Class Methods

		/// <summary>
		/// Sets the content edit form.
		/// </summary>
		protected virtual void SetContentEditForm()
		{
			this.CancelButton1.Command += new System.Web.UI.WebControls.CommandEventHandler(this.Button_Command);
			this.CancelButton1.CommandName = "Cancel";

			if (this.CancelButton2 != null)
			{
				this.CancelButton2.Command += new System.Web.UI.WebControls.CommandEventHandler(this.Button_Command);
				this.CancelButton2.CommandName = "Cancel";
			}

			this.SaveButton1.Command += new System.Web.UI.WebControls.CommandEventHandler(this.Button_Command);
			this.SaveButton1.CommandName = "Save";

			if (this.SaveButton2 != null)
			{
				this.SaveButton2.Command += new System.Web.UI.WebControls.CommandEventHandler(this.Button_Command);
				this.SaveButton2.CommandName = "Save";
			}

			if (this.BackButton1 != null)
			{
				this.BackButton1.NavigateUrl = this.GetListCommand();
			}

			IWiki wiki = null;

			// An empty ParentId means a new wiki. Otherwise the wiki must exist and the user must
			// hold Modify before the fields are filled.
			if (this.ParentId != Guid.Empty)
			{
				wiki = this.WikiManager.GetWiki(this.ParentId);
				this.DemandPermission(wiki, CrudRights.Modify);

				this.WikiName.Text = wiki.Name;
				this.WikiDescription.Text = wiki.Description;
			}
			else
			{
				this.DemandPermission(CrudRights.Create);
			}

			if (this.TabStrip != null)
			{
				// For a new wiki, wiki is null here when the tab rights are checked.
				var canModify = this.CheckPermission(wiki, CrudRights.Modify);
				var canChangePermissions = this.CheckPermission(wiki, CrudRights.ChangePermissions);

				var tabStrip = this.TabStrip;

				if (!canModify)
				{
					// Tab indexes are fixed: 0 preview, 1 edit, 2 permissions. The template's tab
					// strip must have at least three tabs.
					tabStrip.Tabs[1].Visible = false;
				}

				if (!canChangePermissions)
				{
					tabStrip.Tabs[2].Visible = false;
				}

				tabStrip.SelectedIndex = 1;
				tabStrip.AutoPostBack = true;

				// In new mode ParentId is empty, so these links carry an empty item ID.
				tabStrip.Tabs[0].NavigateUrl = this.GetPreviewCommand(this.ParentId);
				tabStrip.Tabs[1].NavigateUrl = this.GetEditCommand(this.ParentId);
				tabStrip.Tabs[2].NavigateUrl = this.GetPermissionsItemCommand(this.ParentId);
			}

			this.NameValidator.ServerValidate += new System.Web.UI.WebControls.ServerValidateEventHandler(this.NameValidator_ServerValidate);
		}

		/// <summary>
		/// Saves the content to data source.
		/// </summary>
		protected virtual void SaveContent()
		{
			// Validation runs here so that a duplicate name stops the save before any data is
			// written.
			this.Page.Validate();

			if (!this.Page.IsValid)
			{
				return;
			}

			IWiki wiki;
			Guid itemId = Guid.Empty;

			if (!this.IsNewItem())
			{
				itemId = this.ParentId;
			}

			string wikiName = WikiName.Text;

			if (itemId == Guid.Empty)
			{
				// Rights are demanded again on save, since the check made when the form was built
				// does not cover the postback.
				this.DemandPermission(CrudRights.Create);

				wiki = this.CreateWiki(wikiName);
				itemId = wiki.ID;
			}
			else
			{
				wiki = this.WikiManager.GetWiki(itemId);
				this.DemandPermission(wiki, CrudRights.Modify);
			}

			// On a rename, every page of the wiki gets the new "Wiki" meta value before the wiki
			// itself is saved, so the pages stay in step with the wiki name.
			if (wiki.Name != wikiName)
			{
				// Zero and zero with an empty filter are passed to fetch the wiki's pages; a null
				// or empty result skips the loop.
				var pages = this.WikiManager.Content.GetContent(0, 0, string.Empty, wiki.ID);

				if (pages != null && pages.Count > 0)
				{
					foreach (IContent content in pages)
					{
						// Each page is saved on its own. If one fails partway, earlier pages keep
						// the new name while the wiki keeps the old one.
						content.SetMetaData("Wiki", wikiName);
						this.WikiManager.Content.SaveContent(content);
					}
				}
			}

			wiki.Name = wikiName;
			wiki.Description = this.WikiDescription.Text;

			this.WikiManager.SaveWiki(wiki);

			// Redirect ends the response, so nothing after this line runs.
			HttpContext.Current.Response.Redirect(this.GetPreviewCommand(itemId));
		}

		/// <summary>
		/// Creates the wiki in the data store.
		/// </summary>
		/// <param name="wikiName">Name of the wiki.</param>
		/// <returns>A newly created wiki object.</returns>
		protected virtual IWiki CreateWiki(string wikiName)
		{
			// Every new wiki gets a home page whose Name and Wiki meta fields are set to the wiki
			// name.
			IWiki wiki = this.WikiManager.CreateWiki(wikiName);
			IContent content = this.WikiManager.CreateWikiItem(wiki);
			content.SetMetaData("Name", wikiName);

			content.SetMetaData("Wiki", wikiName);
			// The resource format string takes the wiki name as argument 0.
			content.Content = string.Format(Telerik.Wiki.Resources.Messages.WikiHomePageDefaultContent, wikiName);
			this.WikiManager.Content.SaveContent(content);

			return wiki;
		}

		/// <summary>
		/// Cancels editing.
		/// </summary>
		protected virtual void CancelEditing()
		{
			// Redirect needs a live request, so nothing is done without one.
			if (HttpContext.Current != null)
			{
				if (this.IsNewItem())
				{
					HttpContext.Current.Response.Redirect(this.GetListCommand());
				}
				else
				{
					HttpContext.Current.Response.Redirect(this.GetPreviewCommand(this.ParentId));
				}
			}
		}

		/// <summary>
		/// Determines whether creating a new item or editing.
		/// </summary>
		/// <returns>A value indicating whether the control is in new item mode.</returns>
		protected virtual bool IsNewItem()
		{
			return ParentId == Guid.Empty;
		}

		/// <summary>
		/// Sets up the FAQ.
		/// </summary>
		protected virtual void SetUpFaqSection()
		{
			if (this.FaqSection != null)
			{
				// The FAQ is shown unless the global "showFaq" setting is false.
				bool showFaq = PersonalizationManager.DefaultInstance.GetGlobalValue<bool>("showFaq", true);
				this.FaqSection.Visible = showFaq;

				// The work area is widened only when there is neither a FAQ nor a localization
				// column to show.
				if (!showFaq && !this.Host.Manager.Provider.AllowLocalization && this.WorkAreaSection != null)
				{
					string cssClasses = this.WorkAreaSection.Attributes["class"];

					if (string.IsNullOrEmpty(cssClasses))
					{
						cssClasses = string.Empty;
					}

					// The class is added only once, so repeated setups don't add it again.
					if (!cssClasses.Contains("noInfoColumn"))
					{
						cssClasses += " noInfoColumn";
					}

					this.WorkAreaSection.Attributes["class"] = cssClasses;
				}
			}
		}
		#endregion
	}

	/// <summary>
	/// Create a new wiki item control.
	/// </summary>
	public class WikiNewView : WikiEditView
	{
		private const string layoutTemplateName = "Telerik.Wiki.Resources.ControlTemplates.Backend.WikiNewView.ascx";

		/// <summary>
		/// Gets or sets the path to the layout template used.
		/// </summary>
		/// <value></value>
		[WebSysTemplate(layoutTemplateName, "WikiNewView_Template_Desc", "/Wiki/", false, "2009-07-31")]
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
		/// Gets the backend layout template name.
		/// </summary>
		/// <value></value>
		protected override string LayoutTemplateName
		{
			get
			{
				return layoutTemplateName;
			}
		}
	}
}
