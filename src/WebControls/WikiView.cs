/*
 * Renders a wiki inside a CMS content view. In list mode it shows one entry per wiki, using each
 * wiki's oldest page; in single-item mode it shows one wiki page with tabs for content, edit,
 * comments, history and search. CreateChildControls drives a request: it picks the behavior mode,
 * reads the item id, tab mode and wiki and page names from the request, and loads the page,
 * possibly redirecting. It then sets permissions, and InitializeControls fills the active tab.
 * These steps fill shared fields (wikiName, wikiPage, itemId, itemContent, wikiPermission, the
 * exists flags) in that order, and the save, delete and rollback handlers read them on postback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Telerik.Framework.Web.Design;
using Telerik.Cms.Engine;
using Telerik.Cms.Engine.WebControls;
using Telerik.Cms.Engine.WebControls.Admin;
using Telerik.Cms.Engine.ContentViewFiltering;
using Telerik.Cms.Web;
using Telerik.Cms.Web.UI;
using Telerik.ItemTemplates;
using Telerik.Security;
using Telerik.Security.Permissions;
using Telerik.Versioning.WebControls;
using Telerik.Web;
using Telerik.Web.UI;
using Telerik.Wiki.WebControls.Search;


namespace Telerik.Wiki.WebControls
{
	[ControlDesigner(
		"Telerik.Wiki.WebControls.Design.WikiViewDesigner, Telerik.Wiki"
	)]
	public class WikiView : ContentView
	{
		/// <summary>
		/// Key under which CreateChildControls stores the current wiki name in HttpContext.Items,
		/// so other controls handling the same request can read it.
		/// </summary>
		public const string WikiNameContextKey = "WikiName";

		/// <summary>
		/// The numeric order of these values is used directly as the selected index of the tab
		/// strip and of the multipage, so it must match the order of tabs and page views in the
		/// template. The names, lowercased, are also the values of the wikimode query parameter.
		/// </summary>
		public enum PageMode
		{
			Content,
			Edit,
			Comments,
			History,
			Search
		}

		#region Constants

		/// <summary>
		/// Query string key read by SetWikiMode and written by CreateWikiTabs into each tab's link.
		/// </summary>
		protected const string WikiPageModeKey = "wikimode";
		/// <summary>
		/// Opening and closing markers that GetWikiText searches for; the text between a pair
		/// becomes a wiki link.
		/// </summary>
		protected const string WikiOpenBracket = @"[[";
		protected const string WikiCloseBracket = @"]]";

		/// <summary>
		/// Embedded template names returned by the SingleItemTemplateName and ItemListTemplateName
		/// getters.
		/// </summary>
		private const string singleItemTemplateName =
			"Telerik.Wiki.Resources.ControlTemplates.Frontend.WikiViewSingleItem.ascx";

		private const string itemListTemplateName = 
			"Telerik.Wiki.Resources.ControlTemplates.Frontend.WikiViewItemList.ascx";

		/// <summary>
		/// Format used when a date placeholder is a plain text control: two-digit day, abbreviated
		/// month name, four-digit year.
		/// </summary>
		private const string dateTimeFormat = "dd MMM yyyy";

		#endregion








		#region Variables

		/// <summary>
		/// Cached page content; set by SetWikiContent or loaded lazily through ItemContent from
		/// itemId.
		/// </summary>
		protected IContent itemContent;
		protected string wikiPage;
		protected string wikiName;
		/// <summary>
		/// Active tab; restored from control state and overridden by the wikimode query parameter
		/// in SetWikiMode.
		/// </summary>
		protected PageMode wikiMode;
		protected string indexCatalogue;
		/// <summary>
		/// Set by SetPermission; CheckPermission reads it, so it must be assigned before any
		/// permission check runs.
		/// </summary>
		protected ApplicationPermission wikiPermission;
		protected WikiManager wikiManager;
		/// <summary>
		/// wikiExists is set by SetPermission when the named wiki record was found;
		/// wikiContentExists is set by SetWikiContent when a page item for the current name was
		/// found or loaded by id.
		/// </summary>
		protected bool wikiExists;
		protected bool wikiContentExists;
		protected IWiki wiki;

		//cache state
		private bool? isOwner;
		/// <summary>
		/// Lazily computed flags; each getter fills its field on first read and reuses it for the
		/// rest of the control's lifetime.
		/// </summary>
		private bool? isDesignMode;
		private bool? isPreviewMode;

		#endregion








		#region Properties

		/// <summary>
		/// Gets or sets the name/path of the wiki item page.
		/// </summary>
		/// <value>The name/path of the wiki item page.</value>
		[Category( "Wiki" )]
		[CmsPersistable( true )]
		[WebSysDescription( "WikiView_WikiPage_Desc" )]
		[CmsBrowsable( true )]
		public string WikiPage
		{
			get
			{
				return wikiPage;
			}
			set
			{
				wikiPage = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the wiki.
		/// </summary>
		/// <value>The name of the wiki.</value>
		[WebSysDescription( "WikiView_WikiName_Desc" )]
		[CmsPersistable( true )]
		[CmsBrowsable( true )]
		[WebEditor( "Telerik.Wiki.WebControls.WikiPicker, Telerik.Wiki" )]
		[System.ComponentModel.Category( "Wiki" )]
		public string WikiName
		{
			get
			{
				return wikiName;
			}
			set
			{
				wikiName = value;
			}
		}

		/// <summary>
		/// Gets or sets the mode of the wiki page.
		/// </summary>
		/// <value>The mode.</value>
		[WebSysDescription( "WikiView_WikiMode_Desc" )]
		[CmsPersistable( true )]
		[CmsBrowsable( true )]
		[Category( "Wiki" )]
		public PageMode WikiMode
		{
			get
			{
				return wikiMode;
			}
			set
			{
				wikiMode = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the Index Catalogue. Used when searching for a phrase.
		/// </summary>
		/// <value>The name of the index catalogue.</value>
		[Category( "Wiki" )]
		[WebEditor( "Telerik.Wiki.WebControls.IndexingServicesPicker, Telerik.Wiki" )]
		[WebSysDescription( "WikiView_IndexCatalogue_Desc" )]
		public string IndexCatalogue
		{
			get
			{
				return indexCatalogue;
			}
			set
			{
				indexCatalogue = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the content provider.
		/// </summary>
		/// <value>The name of the content provider.</value>
		public override string ProviderName
		{
			get
			{
				// Falls back to the wiki manager's default content provider when nothing was
				// stored in view state, so the getter never needs an explicit value to be set.
				var value = ViewState["ProviderName"];
				if( value != null )
				    return (string)value;
                return Wiki.WikiManager.DefaultContentProvider;
			}
			set
			{
				ViewState["ProviderName"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the path to the template to be used when displaying a single item.
		/// </summary>
		[WebSysTemplateAttribute( "Telerik.Wiki.Resources.ControlTemplates.Frontend.WikiViewSingleItem.ascx" ,"WikiViewSingleItem_Template_Desc" ,@"/Wiki/" ,true ,"2009-07-31" )]
		public override string SingleItemTemplatePath
		{
			get
			{
				return base.SingleItemTemplatePath;
			}
			set
			{
				base.SingleItemTemplatePath = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the single item template.
		/// </summary>
		public override string SingleItemTemplateName
		{
			get
			{
				// The getter returns the embedded template constant no matter what the setter
				// passed to the base class.
				return singleItemTemplateName;
			}
			set
			{
				base.SingleItemTemplateName = value;
			}
		}

		/// <summary>
		/// Gets or sets the path to the template to be used when displaying a list of items.
		/// </summary>
		[WebSysTemplateAttribute( "Telerik.Wiki.Resources.ControlTemplates.Frontend.WikiViewItemList.ascx" ,"WikiViewItemList_Template_Desc" ,@"/Wiki/" ,true ,"2009-07-31" )]
		public override string ItemListTemplatePath
		{
			get
			{
				return base.ItemListTemplatePath;
			}
			set
			{
				base.ItemListTemplatePath = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the item list template.
		/// </summary>
		public override string ItemListTemplateName
		{
			get
			{
				return itemListTemplateName;
			}
			set
			{
				base.ItemListTemplateName = value;
			}
		}


		public List<string> SelectedTags
		{
			get
			{
				// Kept in view state so tags chosen through the tag editor survive until
				// SaveContent passes them to Manager.SaveTags; null until the editor raises its
				// Changed event.
				var value = ViewState["SelectedTags"];
				if( value != null )
					return (List<string>)value;
				return null;
			}
			set
			{
				ViewState["SelectedTags"] = value;
			}
		}


		protected virtual IContent ItemContent
		{
			get
			{
				// Loads the item only once and only when an id is known; with an empty itemId this
				// returns whatever SetWikiContent assigned, possibly null.
				if( itemContent == null && itemId != System.Guid.Empty )
				{
					itemContent = Manager.GetContent( itemId );
				}
				return itemContent;
			}
		}

		protected WikiSingleItemContainer WikiSingleContainer
		{
			get
			{
				// Null when SingleContainer is not a WikiSingleItemContainer;
				// CreateSingleItemContainer normally ensures it is.
				return SingleContainer as WikiSingleItemContainer;
			}
		}

		protected WikiManager WikiManager
		{
			get
			{
				// Created on first use with the current ProviderName, so changing ProviderName
				// after this point does not affect the cached manager.
				if( wikiManager == null )
				{
					wikiManager = new WikiManager( ProviderName );
				}

				return wikiManager;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the owner of the current wiki page is logged in.
		/// </summary>
		/// <value><c>true</c> if it is owner; otherwise, <c>false</c>.</value>
		protected virtual bool IsOwner
		{
			get
			{
				// Computed once: true only when the item supports ownership, has a non-empty
				// owner, and that owner equals the current user name ignoring case.
				// CheckPermission ORs this in, so owners pass every rights check.
				if( !isOwner.HasValue )
				{
					if( ItemContent != null && ItemContent is IOwnership )
					{
						string owner = ( ( IOwnership )ItemContent ).Owner;
						isOwner = !string.IsNullOrEmpty( owner ) 
							&& owner.Equals( SecurityManager.GetCurrentUserName(), StringComparison.OrdinalIgnoreCase );
					}
					else
					{
						isOwner = false;
					}
				}

				return isOwner.Value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is in design mode.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is desing mode; otherwise, <c>false</c>.
		/// </value>
		protected virtual bool IsDesignMode
		{
			get
			{
				// True in the Visual Studio designer or when the hosting CMS page is in Design
				// mode; a missing Page or a non-CMS page counts as not design mode.
				if( !isDesignMode.HasValue )
				{
					isDesignMode = false;

					if( DesignMode )
					{
						isDesignMode = true;
					}
					else if( Page != null )//page is null when post back in the design mode of cms
					{
						if( Page is CmsPageBase )
						{
							isDesignMode = ( ( CmsPageBase )Page ).PageMode == CmsPageMode.Design;
						}
					}
				}

				return isDesignMode.Value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is in preview mode.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is preview mode; otherwise, <c>false</c>.
		/// </value>
		protected virtual bool IsPreviewMode
		{
			get
			{
				// True only when the page is a CmsPageBase in Preview mode; SetWikiContent uses it
				// to skip the redirect to the canonical wiki URL.
				if( !isPreviewMode.HasValue )
				{
					isPreviewMode = false;

					if( Page is CmsPageBase )
					{
						isPreviewMode = ( ( CmsPageBase )Page ).PageMode == CmsPageMode.Preview;
					}
				}

				return isPreviewMode.Value;
			}
		}

		#endregion
		#region Event Handlers

		protected void VersionList_AfterRollback( object sender, RollbackEventArgs e )
		{
			// Rollback restores a version; without workflow nothing else would publish it, so it
			// is published here before the controls are rebuilt to show the restored content.
			if( !Manager.Provider.AllowWorkflow )
			{
				// If the provider doesn't implement workflow the item needs to explicitly be published
				Manager.PublishContent( e.ItemID );
			}
			RecreateChildControls();
		}

		/// <summary>
		/// Handles the Click event of the DeleteWiki control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="T:System.EventArgs"/> instance containing the event data.</param>
		protected void DeleteWiki_Click( object sender, EventArgs e )
		{
			// After deleting the current page, the user is sent to the oldest remaining page of
			// the same wiki. If none is left, the wiki name itself is used as the page name, so
			// the redirect still targets a page URL within that wiki.
			Manager.DeleteContent( ItemContent );

			string firstPageName = GetFirstWikiPageName( wikiName );
			if( string.IsNullOrEmpty( firstPageName ) )
			{
				firstPageName = wikiName;
			}

			string wikiUrl = WikiManager.GetWikiPath( SingleItemUrl, wikiName, firstPageName );
			wikiUrl = UrlHelper.ResolveUrl( wikiUrl );
			Context.Response.Redirect( wikiUrl );
		}

		/// <summary>
		/// Handles the Changed event of the TagsControl control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="Telerik.Cms.Engine.WebControls.Admin.ContentTagEditor.TagEditorChangedEventArgs"/> instance containing the event data.</param>
		protected void TagsControl_Changed( object sender, Telerik.Cms.Engine.WebControls.Admin.ContentTagEditor.TagEditorChangedEventArgs e )
		{
			// Only records the selection; the tags are written when SaveContent runs.
			SelectedTags = e.selectedTags;
		}

		protected void SaveEditContent_Click( object sender, EventArgs e )
		{
			// An existing item (non-empty itemId) is saved and the controls rebuilt in place. A
			// new page leaves itemId empty, because SaveContent does not assign it, so the user is
			// redirected to the new page's wiki URL, which then loads it from storage.
			SaveContent();

			if( itemId != System.Guid.Empty )
			{
				RecreateChildControls();
			}
			else
			{
				string url = WikiManager.GetWikiPath( SingleItemUrl, wikiName, wikiPage );
				url = UrlHelper.ResolveUrl( url );
				Context.Response.Redirect( url );
			}
		}
		private void VersionList_BeforeRollback( object sender, RollbackEventArgs e )
		{
			// Cancels the rollback unless the user has Delete rights or owns the item; the same
			// rule sets VersionList.AllowRollback in CreateHistoryForm.
			bool allowRollback = CheckPermission( CrudRights.Delete );

			e.Cancel = !allowRollback;
		}

		/// <summary>
		/// Handles the CategoryAdded event of the AddNewCategory control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="T:System.EventArgs"/> instance containing the event data.</param>
		protected void AddNewCategory_CategoryAdded( object sender, EventArgs e )
		{
			// Reloads the category list so a category just created through the add-category
			// control can be picked right away.
			WikiSingleContainer.CategoriesControl.Refresh();
		}

		#endregion
		#region Base Overrides

		protected override ContentView.SingleItemContainer CreateSingleItemContainer()
		{
			return new WikiSingleItemContainer();
		}

		/// <summary>
		/// Raises the System.Web.UI.Control.Init event.
		/// </summary>
		/// <param name="e">An System.EventArgs object that contains the event data.</param>
		protected override void OnInit( EventArgs e )
		{
			base.OnInit( e );
			if( Page != null )
			{
				// Needed so ASP.NET calls SaveControlState and LoadControlState, which keep
				// wikiMode and indexCatalogue even when view state is disabled.
				Page.RegisterRequiresControlState( this );
			}
		}

		/// <summary>
		/// Saves control state for those control properties that require round-trip information across HTTP requests.
		/// </summary>
		/// <returns>Returns the control state values for those control properties that have been saved using <see cref="M:System.Web.UI.Control.SaveControlState">SaveControlState</see>; if there are no such control property values, returns a null reference.</returns>
		protected override object SaveControlState()
		{
			// Slot order here must match LoadControlState: base state, then mode, then index
			// catalogue.
			object[] state = new object[ 3 ];

			state[ 0 ] = base.SaveControlState();
			state[ 1 ] = wikiMode;
			state[ 2 ] = indexCatalogue;

			return state;
		}

		/// <summary>
		/// Restores control state information from a previous page request that was saved by the <see cref="M:System.Web.UI.Control.SaveControlState">SaveControlState</see> method.
		/// </summary>
		/// <param name="savedState">The saved control state.</param>
		protected override void LoadControlState( object savedState )
		{
			// Reads the slots in the order SaveControlState wrote them; changing either method
			// alone would mis-cast the stored values.
			object[] state = ( object[] )savedState;

			base.LoadControlState( state[ 0 ] );

			wikiMode = ( PageMode )state[ 1 ];
			indexCatalogue = ( string )state[ 2 ];
		}

		protected override void CreateChildControls()
		{
			//disable bookmark of wiki items
			BookmarkEnabled = false;

			// filter by wiki name
			if( !string.IsNullOrEmpty( wikiName ) )
			{
				// Restricts the base content query to items whose Wiki metadata equals this wiki
				// name, quoted so names containing spaces stay one value.
				var builder = new ContentFilterBuilder( this );
				builder.AddFilter( new ContentFilterStatement( "Wiki", string.Format( "\"{0}\"", wikiName ) ) );
			}



			if( BehaviorMode == BehaviorModes.AutoDetect )
			{
				// Auto-detect switches to single-item mode when the request names a page, or when
				// both wiki and page were configured on the control.
				if( !string.IsNullOrEmpty( Context.Request.QueryString[ "wikipage" ] )
					|| ( !string.IsNullOrEmpty( wikiName ) && !string.IsNullOrEmpty( wikiPage ) ) )
				{
					BehaviorMode = BehaviorModes.SingleItem;
				}
			}


			if( this.BehaviorMode == BehaviorModes.AutoDetect
				|| this.BehaviorMode == BehaviorModes.SingleItem )
			{
				// The item id comes first from URL-rewrite data placed in HttpContext.Items, then
				// from the item key in the request, so a rewritten URL wins over a query
				// parameter.
				if( Context.Items.Contains( Manager.Provider.ContentItemKey ) )
				{
					itemId = ( Guid )( ( IUrlRewriteData )Context.Items[ Manager.Provider.ContentItemKey ] ).Data;
				}
				else if( !string.IsNullOrEmpty( Context.Request[ ContentItemKey ] ) )
				{
					itemId = new Guid( Context.Request[ ContentItemKey ] );
				}
			}




			// Runs before the content is loaded so a wikimode value in the query string decides
			// which tab InitializeControls fills.
			SetWikiMode();

			// from base
			bool isSingleView = false;
			if( BehaviorMode == BehaviorModes.AutoDetect && itemId != Guid.Empty )
			{
				isSingleView = true;
			}


			if( isSingleView || BehaviorMode == BehaviorModes.SingleItem )
			{
				// May redirect to the wiki page URL on a first visit, and may fill wikiPage from
				// the query string or from the wiki's first page.
				SetWikiContent();

				// With no page name to show, nothing is rendered in single-item mode.
				if( string.IsNullOrEmpty( wikiPage ) )
				{
					return;
				}

				if( IsDesignMode )
				{
					// In the CMS designer only a placeholder naming the page and wiki is shown;
					// both are HTML-encoded because they may come from configuration or the query
					// string.
					Controls.Add(
						new Literal
						{
							Text = string.Format(
								Resources.Messages.WikiViewDesignModeDetailText,
								HttpUtility.HtmlEncode( wikiPage ),
								HttpUtility.HtmlEncode( wikiName )
							)
						}
					);
					return;
				}
				else
				{
					//creates child controls of the base class here
					base.CreateChildControls();

					// Must run after the wiki name is known and before InitializeControls, whose
					// form builders all call CheckPermission.
					SetPermission();

					if( !wikiContentExists )
					{
						// When no stored page exists, the single container is added here so the
						// tabs and the create form are part of the control tree.
						Controls.Add( SingleContainer );
					}

					InitializeControls();
				}
			}
			else
			{
				base.CreateChildControls();
			}


			if( !string.IsNullOrEmpty( wikiName ) )
			{
				// Shares the wiki name with other controls for the rest of the request.
				Context.Items[ WikiNameContextKey ] = wikiName;
			}
		}

		protected override IList CreateDataSource()
		{
			// Only the unfiltered master list is replaced; any other mode or a filter expression
			// uses the base query over content items.
			if( !IsMasterModeNoFilter() )
			{
				return base.CreateDataSource();
			}

			// Returns one entry per wiki for the current page of results, so SelectContentCount
			// counts wikis in this mode to keep paging consistent.
			return GetWikiFirstPages();
		}

		protected override int SelectContentCount()
		{
			if( !IsMasterModeNoFilter() )
			{
				return base.SelectContentCount();
			}

			// Matches GetWikiFirstPages, which pages over wikis rather than over content items.
			return WikiManager.SelectCount();
		}

		protected override void SetItemMetadata( Control itemContainer, IContent contentItem )
		{
			base.SetItemMetadata( itemContainer, contentItem );

			if( IsMasterModeNoFilter() )
			{
				// No first page was found for a wiki that doesn't has a name. 
				// We use the Name, because it's set to the same value and displaying Page does not make sense here
				ITextControl textControl = FindContentViewControl( "Name", itemContainer ) as ITextControl;
				if( textControl != null )
				{
					// The Name label shows the wiki name taken from the item's Wiki metadata
					// instead of the page name.
					textControl.Text = contentItem.GetMetaData( "Wiki" ) as string;
				}
			}
		}

		#endregion
		#region Wiki specific

		protected void SetWikiMode()
		{
			// Parsing ignores case, so "edit" and "Edit" both select the edit tab, and a numeric
			// string such as "3" also parses, to History. Text that matches no name throws
			// ArgumentException, which is swallowed so the mode from control state stays in
			// effect.
			var mode = Context.Request.QueryString[ WikiPageModeKey ];

			if( !( string.IsNullOrEmpty( mode ) ) )
			{
				try
				{
					wikiMode = ( PageMode )Enum.Parse( typeof( PageMode ), mode, true );
				}
				catch( ArgumentException ) { }
			}
		}

		protected void SetPermission()
		{
			WikiManager manager = WikiManager;
			// Wiki-level permissions apply when the wiki record exists; otherwise the manager's
			// general permission decides, for example whether a new wiki may be created.
			wiki = manager.GetWiki( wikiName );
			wikiExists = wiki != null;

			if( wikiExists )
			{
				wikiPermission = manager.GetPermission( wiki );
			}
			else
			{
				wikiPermission = manager.GetPermission();
			}
		}

		protected void SetWikiContent()
		{
			bool singleItemMode = false;
			// A known id wins. The item is loaded directly, and the wiki and page names are then
			// overwritten from its Wiki and Name metadata further down.
			if( itemId != Guid.Empty )
			{
				itemContent = Manager.GetContent( itemId );
				singleItemMode = true;
				wikiContentExists = true;
			}
			else
			{
				SetWikiInfo();

				// Looks the page up by wiki name and page name after SetWikiInfo has applied query
				// string values and the first-page fallback.
				IContent wikiContent = WikiManager.FindContent( wikiName, wikiPage );
				if( wikiContent != null )
				{
					// On a first live GET, the user is redirected to the wiki path URL for this
					// page unless the request is a tag or category search or no URL could be
					// built. Response.Redirect ends the request, so the lines after it do not run
					// in that case.
					if( !IsPreviewMode &&
						!IsDesignMode &&
						Page != null && !Page.IsPostBack )
					{
						// serve the data from the database on first access
						string wikiUrl = WikiManager.GetWikiPath( SingleItemUrl, wikiName, wikiPage );

						bool isTagSearch = !string.IsNullOrEmpty( Context.Request[ TagItemKey ] );
						bool isCategorySearch = !string.IsNullOrEmpty( Context.Request[ CategoryKey ] );

						if( !isTagSearch && !isCategorySearch && !string.IsNullOrEmpty( wikiUrl ) )
						{
							wikiUrl = UrlHelper.ResolveUrl( wikiUrl );
							Context.Response.Redirect( wikiUrl );
						}

					}
					else
					{
						// In preview, design or postback requests no redirect happens, so the
						// found item's id is kept for later steps such as saving, versioning and
						// tags.
						itemId = wikiContent.ID;
					}

					itemContent = wikiContent;
					wikiContentExists = true;
				}
			}

			// Only the id-based branch sets singleItemMode, so only there are the names replaced
			// by the item's metadata.
			if( singleItemMode )
			{
				wikiPage = ( string )itemContent.GetMetaData( "Name" );
				wikiName = ( string )itemContent.GetMetaData( "Wiki" );
			}
		}

		protected virtual void SetWikiInfo()
		{
			// Query string values override the configured properties only when they are non-empty.
			string name = Context.Request.QueryString[ "wikiname" ];
			string page = Context.Request.QueryString[ "wikipage" ];

			if( !string.IsNullOrEmpty( name ) )
			{
				wikiName = name;
			}
			if( !string.IsNullOrEmpty( page ) )
			{
				wikiPage = page;
			}

			// wiki page not found, try to find the first page
			if( string.IsNullOrEmpty( wikiPage ) && !string.IsNullOrEmpty( wikiName ) )
			{
				// A wiki named without a page falls back to its oldest page, the first by "Created
				// ASC"; an empty wiki leaves wikiPage empty, and CreateChildControls then renders
				// nothing.
				string firstPage = GetFirstWikiPageName( wikiName );

				if( !string.IsNullOrEmpty( firstPage ) )
				{
					wikiPage = firstPage;
				}
			}
		}

		protected void InitializeControls()
		{
			WikiSingleItemContainer container = WikiSingleContainer;

			// set Css Assembly if needed
			if( container.CssFileLink1 != null )
			{
				// The first CSS link takes its resources from the ContentView assembly, the second
				// from this control's AssemblyInfo.
				container.CssFileLink1.AssemblyInfo = typeof( ContentView );
			}
			if( container.CssFileLink2 != null )
			{
				container.CssFileLink2.AssemblyInfo = AssemblyInfo;
			}

			CreateWikiTabs( container.WikiTabs );

			// set active page
			container.WikiPages.SelectedIndex = ( int )wikiMode;

			// set WikiPageName to all Name labels
			for( int pageNum = 1; pageNum <= container.WikiPages.PageViews.Count; pageNum++ )
			{
				// Labels Name1, Name2 and so on, one per page view, get the encoded page name; the
				// loop stops at the first missing label, so a template may provide fewer.
				ITextControl nameLabel = container.GetControl<ITextControl>( string.Format( "Name{0}", pageNum ), false );
				if( nameLabel == null )
				{
					break;
				}
				nameLabel.Text = HttpUtility.HtmlEncode( wikiPage );
			}

			// Only the active tab's form is filled; the other page views keep their template
			// defaults.
			switch( wikiMode )
			{
				case PageMode.Content:
					CreateViewForm( container );
					break;

				case PageMode.Edit:
					CreateEditForm( container );
					break;

				case PageMode.Comments:
					CreateCommentsForm( container );
					break;

				case PageMode.History:
					CreateHistoryForm( container );
					break;

				case PageMode.Search:
					CreateSearchForm( container );
					break;
			}

			// Writes "?wikiname=" followed by the wiki name into a hidden field for use by the
			// page.
			container.WikiQueryString.Value = string.Format( "?{0}={1}", "wikiname", WikiName );
		}

		protected virtual void CreateViewForm( WikiSingleItemContainer container )
		{
			if( CheckPermission( CrudRights.View ) )
			{
				if( wikiContentExists )
				{
					// Dynamic links in the stored HTML are resolved to URLs before the [[...]]
					// markup is turned into anchors by GetWikiText.
					string rawContent = ( string )ItemContent.Content;

					if( ItemContent is IDynamicLinkContainer && ( ( IDynamicLinkContainer )ItemContent ).HasDynamicLinks )
					{
						rawContent = LinkParser.ResolveLinks( rawContent, ContentManager.ResolveItemUrl );
					}

					ITextControl contentText =
						( ITextControl )container.ContentControl;
					contentText.Text = GetWikiText( rawContent );
				}

				// The empty-content placeholder shows only when no stored page exists, inviting
				// creation.
				container.EmptyContent.Visible = !wikiContentExists;
			}
			else
			{
				// Without View rights, the content page view is emptied and replaced by a message,
				// so none of the page text is sent.
				RadPageView wikiPage = container.WikiPages.FindPageViewByID( "wikiContent" );
				wikiPage.Controls.Clear();
				wikiPage.Controls.Add( new Literal { Text = Resources.Messages.NotEnoughRightsView } );
			}
		}

		protected virtual void CreateCommentsForm( WikiSingleItemContainer container )
		{
			// With comments disabled the comments page view is simply emptied; CreateWikiTabs
			// hides its tab in the same case.
			if( AllowComments )
			{
				if( CheckPermission( CrudRights.View ) )
				{
					// Comments are shown without moderation for users who may view the page.
					container.CommentsList.Moderation = false;
				}
				else
				{
					RadPageView commentsPage = container.WikiPages.FindPageViewByID( "wikiComments" );
					commentsPage.Controls.Clear();
					commentsPage.Controls.Add( new Literal { Text = Resources.Messages.NotEnoughRightsView } );
				}
			}
			else
			{
				RadPageView commentsPage = container.WikiPages.FindPageViewByID( "wikiComments" );
				commentsPage.Controls.Clear();
			}
		}

		protected virtual void CreateHistoryForm( WikiSingleItemContainer container )
		{
			if( CheckPermission( CrudRights.View ) )
			{
				bool versioningEnabled = Manager.Provider.AllowVersioning;

				// NOTE: seems too much not to show versions even if not allowed versioning, 
				// but leave the functionality and just don't display the control by default in aspx
				// to be able to show it on demand
				if( versioningEnabled && container.VersionListControl != null )
				{
					VersionList versionList = container.VersionListControl;

					versionList.ItemId = itemId;
					versionList.ProviderName = Manager.Provider.VersioningProviderName;
					versionList.PreviewUrl = Manager.Provider.ContentVersionViewUrl;
					versionList.BeforeRollback += VersionList_BeforeRollback;
					versionList.AfterRollback += VersionList_AfterRollback;

					versionList.AllowRollback = CheckPermission( CrudRights.Delete );
				}
			}
			else
			{
				RadPageView historyPage = container.WikiPages.FindPageViewByID( "wikiHistory" );
				historyPage.FindControl( "historyContainer" ).Visible = false;
				historyPage.FindControl( "historyContainerNoPerm" ).Visible = true;
			}
		}

		protected virtual void CreateEditForm( WikiSingleItemContainer container )
		{
			// An existing page needs Modify rights, plus either an existing wiki or Create rights
			// to make one. A page not yet stored needs only Create rights. Example: an existing
			// wiki, a missing page and a user with Create but not Modify gives true through the
			// second branch.
			bool editAvailable = ( ( wikiExists || ( !wikiExists && CheckPermission( CrudRights.Create ) ) ) &&
								( wikiContentExists && CheckPermission( CrudRights.Modify ) ) ) ||
								( !wikiContentExists && CheckPermission( CrudRights.Create ) );

			if( editAvailable )
			{
				// process buttons and internal events
				container.Editor.EditModes = EditModes.Design | EditModes.Html;

				if( wikiContentExists )
				{
					string rawContent = ( string )ItemContent.Content;

					// resolve dynamic links to Edit
					if( ItemContent is IDynamicLinkContainer && ( ( IDynamicLinkContainer )ItemContent ).HasDynamicLinks )
					{
						// Links are resolved into a form the editor can show; SaveContent
						// unresolves them again before storing.
						rawContent = LinkParser.ResolveLinks( rawContent, ContentManager.ResolveItemUrl, null, true, false );
					}

					container.Editor.Content = rawContent;
				}


				// Handlers are attached on every control build because CreateChildControls runs
				// again on postback, before the click event fires.
				container.SaveEditContent.Click += SaveEditContent_Click;

				// create tools for allowed items
				CreateWikiEditorTools( container.Editor );

				// add delete command
				if( wikiContentExists && CheckPermission( CrudRights.Delete ) )
				{
					( ( Control )container.DeleteWiki ).Visible = true;
					container.DeleteWiki.Click += DeleteWiki_Click;
				}
				else
				{
					( ( Control )container.DeleteWiki ).Visible = false;
				}

				// wiki categories and tags controls
				if( container.TagsControl != null )
				{
					// Selections from the tag editor are captured in SelectedTags for SaveContent.
					container.TagsControl.Changed +=
						new Cms.Engine.WebControls.Admin.ContentTagEditor.ChangedEventHandler( TagsControl_Changed );

					container.TagsControl.ProviderName = ProviderName;
					if( wikiContentExists )
					{
						container.TagsControl.ContentId = itemId;
					}
				}

				if( container.CategoriesControl != null )
				{
					container.CategoriesControl.ProviderName = ProviderName;
					if( wikiContentExists )
					{
						container.CategoriesControl.ContentId = itemId;
					}
				}

				if( container.AddNewCategory != null )
				{
					container.AddNewCategory.ProviderName = ProviderName;
					container.AddNewCategory.CategoryAdded += AddNewCategory_CategoryAdded;
				}

				// wiki DisplayName control
				if( container.DisplayName != null )
				{
					if( wikiContentExists )
					{
						object displayNameValue = ItemContent.GetMetaData( "DisplayName" );
						if( displayNameValue != null )
						{
							// A missing DisplayName value counts as true, both for stored pages
							// without it and for new pages.
							container.DisplayName.Checked = ( bool )displayNameValue;
						}
						else
						{
							container.DisplayName.Checked = true;
						}
					}
					else
					{
						container.DisplayName.Checked = true;
					}
				}

				// wiki edit message control: Creating/Editing
				if( container.EditActionText != null )
				{
					if( wikiContentExists )
					{
						container.EditActionText.Text = Resources.Messages.Editing;
					}
					else
					{
						container.EditActionText.Text = Resources.Messages.Creating;
					}
				}
			}
			else
			{
				// Without edit rights, the form is hidden and the template's no-permission panel
				// is shown instead.
				RadPageView editPage = container.WikiPages.FindPageViewByID( "wikiEdit" );
				editPage.FindControl( "editContainer" ).Visible = false;
				editPage.FindControl( "editContainerNoPerm" ).Visible = true;
			}
		}

		protected virtual void CreateSearchForm( WikiSingleItemContainer container )
		{
			if( CheckPermission( CrudRights.View ) )
			{
				// The combined search uses the content provider's name and the configured index
				// catalogue.
				container.CombinedSearch.ProviderName = Manager.Provider.Name;
				container.CombinedSearch.IndexCatalogue = indexCatalogue;
			}
			else
			{
				RadPageView searchPage = container.WikiPages.FindPageViewByID( "wikiSearch" );
				searchPage.Controls.Clear();
				searchPage.Controls.Add( new Literal { Text = Resources.Messages.NotEnoughRightsView } );
			}
		}

		protected void CreateWikiTabs( RadTabStrip tabStrip )
		{
			// Builds the tab base URL from the current path plus the encoded wikiname and wikipage
			// query values, ending with "wikimode=". Example: path /wiki.aspx with wikiname "My
			// Wiki" and no page gives "/wiki.aspx?wikiname=My+Wiki&wikimode=", and the Edit tab
			// gets that plus "edit".
			StringBuilder baseUrl = new StringBuilder( Context.Request.Path );

			string wikiName = Context.Request.QueryString[ "wikiname" ];
			string wikiPage = Context.Request.QueryString[ "wikipage" ];

			string startParam = "?";

			if( !string.IsNullOrEmpty( wikiName ) )
			{
				baseUrl.AppendFormat( "{0}{1}={2}", startParam, "wikiname", HttpUtility.UrlEncode( wikiName ) );
				startParam = "&";
			}
			if( !string.IsNullOrEmpty( wikiPage ) )
			{
				baseUrl.AppendFormat( "{0}{1}={2}", startParam, "wikipage", HttpUtility.UrlEncode( wikiPage ) );
				startParam = "&";
			}

			baseUrl.AppendFormat( "{0}{1}=", startParam, WikiPageModeKey );

			string reUrl = baseUrl.ToString();

			//set js urls
			string[] tabNames = Enum.GetNames( typeof( PageMode ) );
			string curMode = Enum.GetName( typeof( PageMode ), wikiMode );
			foreach( string tabName in tabNames )
			{
				RadTab curTab = tabStrip.FindTabByValue( tabName );
				if( curTab != null )
				{
					// The active tab gets an empty URL so clicking it does not reload the page;
					// every other tab links to its lowercased mode name.
					if( tabName != curMode )
					{
						curTab.NavigateUrl = UrlHelper.ResolveUrl( reUrl + tabName.ToLowerInvariant() );
					}
					else
					{
						curTab.NavigateUrl = string.Empty;
					}
				}
			}

			tabStrip.SelectedIndex = ( int )wikiMode;

			// Hides the Comments tab when comments are disabled, matching CreateCommentsForm,
			// which empties its page view.
			if( !AllowComments )
			{
				RadTab tabComments = tabStrip.FindTabByValue( PageMode.Comments.ToString() );
				if( tabComments != null )
				{
					tabComments.Visible = false;
				}
			}
		}

		protected void CreateWikiEditorTools( RadEditor editor )
		{
			EditorToolGroup toolbar = null;

			// find "Insert toolbar" first ("Main" is too much and second looks awkward and unusable on RAD)
			foreach( EditorToolGroup group in editor.Tools )
			{
				// Uses the toolbar tagged "InsertToolbar" when the editor configuration has one;
				// otherwise a new group is appended.
				if( group.Tag == "InsertToolbar" )
				{
					toolbar = group;
					break;
				}
			}


			// if no such toolbar exist, add new one
			if( toolbar == null )
			{
				toolbar = new EditorToolGroup();
				editor.Tools.Add( toolbar );
			}


			// add wiki tools to the toolbar
			EditorTool tool = toolbar.FindTool( "WikiLinkManager" );

			// Adds the wiki link tool only once, so repeated control builds do not duplicate it.
			if( tool == null )
			{
				tool = new EditorTool( "WikiLinkManager" );
				tool.Text = Resources.Messages.WikiLinkManager;
				toolbar.Tools.Add( tool );
			}
		}

		#endregion
		#region Private - Rendering

		/// <summary>
		/// Sets rendering of header from the content
		/// </summary>
		/// <param name="itemContainer"></param>
		/// <param name="contentItem"></param>
		protected override void SetItemContent( Control itemContainer, IContent contentItem )
		{
			Control dateModifiedLiteral, dateModifiedContainer, dateCreatedLiteral, dateCreatedContainer;

			// DateTime.MinValue counts as no date: the matching container is hidden instead of
			// showing a placeholder. A DateTimeLiteral gets the raw date; any other text control
			// gets it formatted with dateTimeFormat.
			if( contentItem.DateModified != DateTime.MinValue )//set DateModified
			{
				//set literal
				dateModifiedLiteral = FindContentViewControl( "dateModified", itemContainer );
				if( dateModifiedLiteral != null )
				{
					if( dateModifiedLiteral is DateTimeLiteral )
					{
						( ( DateTimeLiteral )dateModifiedLiteral ).Date = contentItem.DateModified;
					}
					else if( dateModifiedLiteral is ITextControl )
					{
						( ( ITextControl )dateModifiedLiteral ).Text =
							contentItem.DateModified.ToString( dateTimeFormat );
					}
				}
			}
			else//hide DateModified (ie DateModified == null)
			{
				//find DateModified container and hide him
				dateModifiedContainer = FindContentViewControl( "dateModifiedContainer", itemContainer );
				if( dateModifiedContainer != null )
				{
					dateModifiedContainer.Visible = false;
				}
			}

			if( contentItem.DateCreated != DateTime.MinValue )//set DateCreated
			{
				//set literal
				dateCreatedLiteral = FindContentViewControl( "dateCreated", itemContainer );
				if( dateCreatedLiteral != null )
				{
					if( dateCreatedLiteral is DateTimeLiteral )
					{
						( ( DateTimeLiteral )dateCreatedLiteral ).Date = contentItem.DateCreated;
					}
					else if( dateCreatedLiteral is ITextControl )
					{
						( ( ITextControl )dateCreatedLiteral ).Text =
							contentItem.DateCreated.ToString( dateTimeFormat );
					}
				}
			}
			else
			{
				//find DateCreated container and hide him
				dateCreatedContainer = FindContentViewControl( "dateCreatedContainer", itemContainer );
				if( dateCreatedContainer != null )
				{
					dateCreatedContainer.Visible = false;
				}
			}

			base.SetItemContent( itemContainer, contentItem );

			//set ItemUrl of the fullContent links of the WikiList template

			if( contentItem.DateCreated == DateTime.MinValue )
			{
				// Only items without a creation date have their fullContent1 to fullContent5 links
				// set here, pointing at the wiki path built from the item's Wiki and Name
				// metadata. The loop stops at the first missing control or one that is not a
				// HyperLink.
				string href = WikiManager.GetWikiPath( SingleItemUrl, ( string )contentItem.GetMetaData( "Wiki" ), ( string )contentItem.GetMetaData( "Name" ) );
				for( int pageInc = 1; pageInc < 6; pageInc++ )
				{
					Control fullContentControl = FindContentViewControl( "fullContent" + pageInc, itemContainer );

					if( !( fullContentControl is HyperLink ) )
						break;

					( ( HyperLink )fullContentControl ).NavigateUrl = href;
				}
			}
		}

		protected override void SetSingleItemContent( IContent item )
		{
			base.SetSingleItemContent( item );

			//Note: Read IMPORTANT note in SingleItemTemplate.ascx (placed in Category controls). 
			// When that note changes this note must change also to fix category link navigation bug
			HyperLink hyperLink = SingleContainer.GetControl<HyperLink>( "Category2", false );
			if( hyperLink != null )
			{
				base.SetItemCategory( hyperLink, item );
			}

			// The plhName placeholder, which holds the page title, is shown or hidden per page by
			// the stored DisplayName flag; with no stored value it is left as the template set it.
			object displayNameValue = item.GetMetaData( "DisplayName" );
			if( displayNameValue != null )
			{
				Control nameControl = SingleContainer.GetControl<Control>( "plhName", false );
				if( nameControl != null )
				{
					nameControl.Visible = ( bool )displayNameValue;
				}
			}
		}

		#endregion
		#region Private - Save event implementation

		protected virtual void SaveContent()
		{
			// Saving a page into a wiki that does not exist yet first creates and saves that wiki,
			// but only with Create rights or ownership.
			if( !wikiExists && CheckPermission( CrudRights.Create ) )
			{
				wiki = WikiManager.CreateWiki( wikiName );
				WikiManager.SaveWiki( wiki );
			}

			WikiSingleItemContainer container = WikiSingleContainer;
			IContent content;

			// A new page is created in the wiki and given its Name and Wiki metadata; an existing
			// one is edited through its staged copy.
			if( itemId == Guid.Empty )
			{
				content = WikiManager.CreateWikiItem( wiki );
				content.SetMetaData( "Name", wikiPage );
				content.SetMetaData( "Wiki", wikiName );
			}
			else
			{
				content = Manager.GetStagedContent( itemId );
			}

			content.Content = LinkParser.UnresolveLinks( container.Editor.Content );

			// Invalidates the count cache for the old category before it is replaced, so the
			// previous category's item count is recalculated.
			if( Manager.MetaKeys.ContainsKey( "Category" ) && content.GetMetaData( "Category" ) != null )
			{
				Manager.InvalidateCategoryCountCache( content.GetMetaData( "Category" ).ToString() );
			}

			if( container.CategoriesControl != null )
			{
				content.SetMetaData( "Category", container.CategoriesControl.Text );
			}
			if( container.DisplayName != null )
			{
				content.SetMetaData( "DisplayName", container.DisplayName.Checked );
			}

			//save tags
			Manager.SaveTags( content.ID, SelectedTags );

			Manager.SaveContent( content );
		}

		protected string GetWikiText( string rawText )
		{
			// Null or empty text yields an empty string.
			if( string.IsNullOrEmpty( rawText ) )
			{
				return string.Empty;
			}

			// Searching happens on rawText and replacing on text. Each matched token is
			// overwritten in rawText with dashes of the same length, so it is not found again and
			// later indexes stay valid, while text grows or shrinks as anchors are put in.
			StringBuilder text = new StringBuilder( rawText );

			bool next = true;
			int firstIndex = 0;
			int nextIndex = firstIndex;
			int lastIndex = firstIndex;
			string token = string.Empty;

			while( next )
			{
				// nextIndex is 0 only before the first token, since any later opener is at least
				// two characters in. From then on the scan continues from the opener found after
				// the previous one.
				if( nextIndex < 1 )
				{
					firstIndex = rawText.IndexOf( WikiOpenBracket, lastIndex );
				}
				else
				{
					firstIndex = nextIndex;
				}

				if( firstIndex != -1 )
				{
					int startLinkIndex = firstIndex + WikiOpenBracket.Length;

					nextIndex = rawText.IndexOf( WikiOpenBracket, startLinkIndex );
					lastIndex = rawText.IndexOf( WikiCloseBracket, startLinkIndex );

					// A token is taken only when its closer comes before the next opener. Example:
					// in "a [[Home]] b [[Help|Aid]]" the first pass finds the opener at 2, the
					// closer at 8 and the next opener at 13, so "[[Home]]" is replaced and the
					// scan resumes at 13.
					if( lastIndex != -1 && ( nextIndex == -1 || lastIndex < nextIndex ) )
					{
						token = rawText.Substring( firstIndex, lastIndex - firstIndex + WikiCloseBracket.Length );
						// Every occurrence of the same token is replaced at once, in both rawText
						// and text.
						rawText = rawText.Replace( token, new string( '-', token.Length ) );

						text.Replace( token, BuildWikiLink( token.Substring( WikiOpenBracket.Length, token.Length - WikiOpenBracket.Length - WikiCloseBracket.Length ) ) );

						if( nextIndex != -1 )
							continue;

						next = false;
					}
					else if( nextIndex == -1 )
					{
						next = false;
					}
				}
				else
				{
					next = false;
				}
			}

			return text.ToString();
		}

		protected string BuildWikiLink( string link )
		{
			string wiki = wikiName;
			string wikiPage = null;
			string display = null;

			// One part means a page in the current wiki; two parts split on ':' mean wiki then
			// page. The page part may be "page|display"; otherwise the page name is also the
			// display text. Example: "Docs:Setup|Install guide" links to page Setup in wiki Docs,
			// labelled "Install guide".
			string[] subStr = link.Split( ':' );
			string[] linkAndTitle = null;

			switch( subStr.Length )
			{
				case 1:
					wiki = wikiName;
					linkAndTitle = subStr[ 0 ].Split( '|' );
					break;
				case 2:
					wiki = subStr[ 0 ];
					linkAndTitle = subStr[ 1 ].Split( '|' );
					break;
			}

			if( linkAndTitle != null )
			{
				switch( linkAndTitle.Length )
				{
					case 1:
						display = wikiPage = linkAndTitle[ 0 ];
						break;
					case 2:
						wikiPage = linkAndTitle[ 0 ];
						display = linkAndTitle[ 1 ];
						break;
				}
			}

			// check page
			bool isPageExists;
			// Also reports whether the target page exists. A missing page gets a title with a
			// "does not exist" suffix and class "new", so it can be styled differently.
			string url = WikiManager.GetWikiPath( SingleItemUrl, wiki, wikiPage, out isPageExists );
			url = UrlHelper.ResolveUrl( url );

			string title = display;
			string cssClass = null;

			if( !isPageExists )
			{
				title = string.Format( "{0} ({1})", display, Resources.Messages.PageDoesNotExist );
				cssClass = " class=\"new\"";
			}

			HttpServerUtility server = Context.Server;

			// Title and display text are HTML-encoded before being placed in the anchor.
			return string.Format(
				"<a href=\"{0}\" title=\"{1}\"{2}>{3}</a>",
				url,
				server.HtmlEncode( title ),
				cssClass,
				server.HtmlEncode( display )
			);
		}

		protected virtual string ResolveItemUrl( string provider, Guid id, bool resolveAsAbsoluteUrl )
		{
			// Ids from a known content provider resolve to the item's URL with extension;
			// otherwise the id is looked up as a site map node key. If neither finds anything, a
			// readable "Item not found" text is returned instead of a URL.
			if( ContentManager.Providers.ContainsKey( provider ) )
			{
				IContent contentItem = ContentManager.Providers[ provider ].GetContent( id );
				if( contentItem != null )
				{
					return ResolveUrl( contentItem.UrlWithExtension );
				}
			}
			else
			{
				// check Sitemap NavigationProviders
				SiteMapNode contentNode = System.Web.SiteMap.Provider.FindSiteMapNodeFromKey( id.ToString() );
				if( contentNode != null )
				{
					return ResolveUrl( contentNode.Url );
				}
			}

			return "Item not found: [" + provider + "]" + id;
		}

		protected string GetFirstWikiPageName( string wikiName )
		{
			// Returns the Name metadata of the wiki's oldest page, or null when the wiki has no
			// pages.
			IContent page = GetFirstWikiPage( wikiName );
			if( page != null )
			{
				return page.GetMetaData( "Name" ) as string;
			}
			return null;
		}

		protected IContent GetFirstWikiPage( string wikiName )
		{
			List<IMetaSearchInfo> filterItems = new List<IMetaSearchInfo>();
			filterItems.Add( new MetaSearchInfo( MetaValueTypes.String, "Wiki", wikiName, SearchCondition.Equals ) );

			// Sorting by "Created ASC" makes the first result the earliest page created with this
			// exact Wiki metadata value.
			IList list = Manager.GetContent( "Created ASC", filterItems.ToArray() );
			if( list != null && list.Count > 0 )
			{
				return ( IContent )list[ 0 ];
			}
			return null;
		}

		protected IList GetWikiFirstPages()
		{
			// Pages over wikis sorted by name using the view's current start index and page size,
			// so each list entry stands for one wiki.
			IList wikis = WikiManager.GetWikis( GetContentStartIndex(), GetPageSize(), "Name ASC" );
			List<IContent> list = new List<IContent>( wikis.Count );

			foreach( IWiki wiki in wikis )
			{
				IContent page = GetFirstWikiPage( wiki.Name );
				if( page == null )
				{
					// wiki without a page
					page = Manager.CreateContent( "text/html" );
					page.SetMetaData( "Wiki", wiki.Name );
					page.SetMetaData( "Name", wiki.Name );
				}

				if( page != null )
				{
					list.Add( page );
				}
			}

			return list;
		}

		#endregion
		#region Permissions

		protected virtual bool CheckPermission( int rights )
		{
			// Passes when the wiki permission grants the requested CRUD rights or the current user
			// owns the item.
			return wikiPermission.CheckDemand( rights ) || IsOwner;
		}

		protected virtual bool IsMasterModeNoFilter()
		{
			// True only for master data source mode with no filter expression; this selects the
			// one-entry-per-wiki listing.
			return BehaviorMode == BehaviorModes.MasterDataSourceItem && string.IsNullOrEmpty( FilterExpression );
		}
		#endregion
		#region Classes

		protected class WikiSingleItemContainer : SingleItemContainer
		{
			#region Properties

			/// <summary>
			/// Each property looks its control up by ID in the loaded template on every access.
			/// Those requested with false are optional, and callers check them for null before use.
			/// </summary>
			public RadEditor Editor { get { return GetControl<RadEditor>( "Editor", true ); } }

			public IButtonControl SaveEditContent { get { return GetControl<IButtonControl>( "saveEditContent", true ); } }

			public RadMultiPage WikiPages { get { return GetControl<RadMultiPage>( "wikiPages", true ); } }

			public RadTabStrip WikiTabs { get { return GetControl<RadTabStrip>( "wikiTabs", true ); } }

			public IButtonControl DeleteWiki { get { return GetControl<IButtonControl>( "deleteWiki", true ); } }

			public VersionList VersionListControl { get { return GetControl<VersionList>( "versionListControl", true ); } }

			public Control EmptyContent { get { return GetControl<Control>( "emptyContent", true ); } }

			public Cms.Engine.WebControls.Admin.IContentTagEditor TagsControl { get { return GetControl<Cms.Engine.WebControls.Admin.IContentTagEditor>( "tagsControl", false ); } }

			public ICheckBoxControl DisplayName { get { return GetControl<ICheckBoxControl>( "DisplayName", false ); } }

			public ITextControl EditActionText { get { return GetControl<ITextControl>( "editActionText", false ); } }

			public NewContentCategoriesField CategoriesControl { get { return GetControl<NewContentCategoriesField>( "Category", false ); } }

			public Telerik.Wiki.WebControls.Search.WikiCombinedSearch CombinedSearch { get { return GetControl<Telerik.Wiki.WebControls.Search.WikiCombinedSearch>( "combinedSearch", true ); } }

			public HiddenField WikiQueryString { get { return GetControl<HiddenField>( "wikiQueryString", true ); } }

			public CssFileLink CssFileLink2 { get { return GetControl<CssFileLink>( "CssFileLink2", false ); } }

			public WikiCommentsList CommentsList { get { return GetControl<WikiCommentsList>( "commentsList", true ); } }

			public NewCategory AddNewCategory { get { return GetControl<NewCategory>( "addNewCategory", false ); } }

			#endregion
		}
		#endregion
	}
}
