/*
 * Front-end picker for a wiki page. It offers a combo of wikis, bound on every init from
 * WikiManager.GetWikis, and a page combo that loads on demand. Each wiki item carries a page count
 * attribute for client script. When the page combo asks for items, the wiki name and the typed
 * text filter content through the ContentManager, and up to MaxItemRequested page names come back
 * in name order. Provider, HideSingleWiki and MaxItemRequested live in view state, both managers
 * are created lazily from ProviderName, and client IDs are exposed so page script can reach the
 * parts.
 */
namespace Telerik.Wiki.WebControls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;

    using Telerik.Cms.Engine;
    using Telerik.Cms.Web.UI;
    using Telerik.Web.UI;

    /// <summary>
    /// Front-end picker: a combo of wikis and a load-on-demand combo of pages within the chosen
    /// wiki.
    /// </summary>
    public class WikiSelector : SimpleControl
    {
        /// <summary>
        /// Key read from the combo's client context in PagesList_ItemsRequested.
        /// </summary>
        protected const string WikiNameClientKey = "wikiName";
        /// <summary>
        /// Used by MaxItemRequested when no value has been set.
        /// </summary>
        protected const int DefaultMaxItemRequested = 10;

        private const string layoutTemplateName = "Telerik.Wiki.Resources.ControlTemplates.Frontend.WikiSelector.ascx";

        private ContentManager manager;
        private WikiManager wikiManager;

        /// <summary>
        /// Created on first use and rebuilt whenever ProviderName no longer matches the cached
        /// manager's provider.
        /// </summary>
        protected virtual ContentManager Manager
        {
            get
            {
                if (this.manager == null || this.manager.Provider.Name != this.ProviderName)
                {
                    this.manager = new ContentManager(this.ProviderName);
                }

                return this.manager;
            }
        }

        /// <summary>
        /// Falls back to the configured default content provider while nothing is stored in view
        /// state.
        /// </summary>
        public virtual string ProviderName
        {
            get
            {
                var tempValue = this.ViewState["ProviderName"];
                if (tempValue != null)
                {
                    return (string)tempValue;
                }

                return Configuration.ConfigHelper.Handler.DefaultContentProvider;
            }

            set
            {
                this.ViewState["ProviderName"] = value;
            }
        }

        /// <summary>
        /// False until set.
        /// </summary>
        public bool HideSingleWiki
        {
            get
            {
                var tempValue = this.ViewState["HideSingleWiki"];
                return tempValue != null && (bool)tempValue;
            }

            set
            {
                this.ViewState["HideSingleWiki"] = value;
            }
        }

        /// <summary>
        /// Limits how many page names one on-demand request returns. Example: typing "Ho" for the
        /// wiki "Docs" returns at most 10 names containing "Ho" when this is unset.
        /// </summary>
        public virtual int MaxItemRequested
        {
            get
            {
                var tempValue = this.ViewState["MaxItemRequested"];
                if (tempValue != null)
                {
                    return (int)tempValue;
                }

                return DefaultMaxItemRequested;
            }

            set
            {
                this.ViewState["MaxItemRequested"] = value;
            }
        }
        
        /// <summary>
        /// Created once from ProviderName on first use. Unlike Manager, it is not rebuilt if
        /// ProviderName changes afterwards.
        /// </summary>
        public WikiManager WikiManager
        {
            get
            {
                if (this.wikiManager == null)
                {
                    this.wikiManager = new WikiManager(this.ProviderName);
                }

                return this.wikiManager;
            }
        }

        /// <summary>
        /// These client IDs let page script find the combos, the page container and the page
        /// inputs.
        /// </summary>
        public string WikiListClientID { get { return this.WikiList.ClientID; } }

        public string PagesListClientID { get { return this.PagesList.ClientID; } }

        public string PagesListContainerClientID { get { return this.PagesListContainer.ClientID; } }

        public string PageNameClientID { get { return ((Control)this.PageName).ClientID; } }

        public string PageTxtClientID { get { return ((Control)this.PageTxt).ClientID; } }

        [WebSysTemplate(
            "Telerik.Wiki.Resources.ControlTemplates.Frontend.WikiSelector.ascx",
            "WikiSelector_Template_Desc",
            "/Wiki/", true, "2009-07-31")]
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

        public override string LayoutTemplateName
        {
            get
            {
                return layoutTemplateName;
            }
        }

        protected override void InitializeControls(Control controlContainer)
        {
            base.InitializeControls(controlContainer);
            
            // With load on demand, PagesList_ItemsRequested fills the page combo during a callback
            // instead of at bind time.
            this.PagesList.EnableLoadOnDemand = true;
            this.PagesList.EnableItemCaching = true;

            this.PagesList.ItemsRequested += this.PagesList_ItemsRequested;
            // Text and value are both the page name, matching the items that
            // PagesList_ItemsRequested adds.
            this.PagesList.DataTextField = "Name";
            this.PagesList.DataValueField = "Name";

            // The handler is attached before DataBind so every wiki item gets its count attribute.
            this.WikiList.ItemDataBound += this.WikiList_ItemDataBound;
            this.WikiList.DataTextField = "Name";
            this.WikiList.DataValueField = "Name";
            // The wiki list is bound on every init, postback included.
            this.WikiList.DataSource = this.WikiManager.GetWikis();
            this.WikiList.DataBind();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Forces the template and InitializeControls to run by load time, so the combos and
            // their handlers exist for postback events and prerender.
            this.EnsureChildControls();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // With HideSingleWiki set and at most one wiki, the wiki combo is hidden by CSS, not
            // removed, so client script can still reach it.
            if(this.HideSingleWiki && this.WikiList.Items.Count <= 1)
            {
                this.WikiListContainer.Style[HtmlTextWriterStyle.Display] = "none";
            }
        }

        /// <summary>
        /// These empty overrides render no outer tag, leaving only the template's markup.
        /// </summary>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
        }

        public override void RenderEndTag(HtmlTextWriter writer)
        {
        }

        protected void PagesList_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            // The wiki comes from the client context under "wikiName"; the "wikiname" query
            // string is the fallback.
            string wikiName = e.Context[WikiNameClientKey] as string;
            if (string.IsNullOrEmpty(wikiName))
            {
                wikiName = this.Context.Request.QueryString["wikiname"];
            }

            IList filteredContents = this.GetFilteredContentByWiki(wikiName, e.Text);

            if (filteredContents != null)
            {
                // The result holds page names as strings. It is null when no wiki name is known,
                // so no items are added.
                foreach (string name in filteredContents)
                {
                    RadComboBoxItem item = new RadComboBoxItem(name, name);

                    this.PagesList.Items.Add(item);
                }
            }
        }

        protected void WikiList_ItemDataBound(object sender, RadComboBoxItemEventArgs e)
        {            
            IWiki wiki = e.Item.DataItem as IWiki;
            if (wiki == null)
            {
                return;
            }

            // The page count goes out as a "contentCount" attribute for client script; this runs
            // one count query per wiki.
            int count = this.WikiManager.Content.ContentCount(wiki.ID);
            
            e.Item.Attributes.Add("contentCount", count.ToString());                
        }

        /// <summary>
        /// Hides the text-entry container, shows the page combo container and queues a client call
        /// to setWikiPage(checkWiki()) after the client application loads. Those script functions
        /// are expected to be defined on the page.
        /// </summary>
        public void ShowWikiPageInput()
        {
            HtmlGenericControl pageTxtCnt = this.Container.GetControl<HtmlGenericControl>("pageTxtCnt", true);
            HtmlGenericControl pageBoxCnt = this.Container.GetControl<HtmlGenericControl>("pageBoxCnt", true);

            pageTxtCnt.Style[HtmlTextWriterStyle.Display] = "none";
            pageBoxCnt.Style[HtmlTextWriterStyle.Display] = "block";

            this.Page.ClientScript.RegisterStartupScript(GetType(), "setWikiPage", "Sys.Application.add_load(function(){setWikiPage(checkWiki());});" ,true);
        }

        /// <summary>
        /// Returns a list of page names despite the IList type. The query filters on the Wiki meta
        /// field equal to wikiName and, when text is given, on Name containing it.
        /// </summary>
        protected IList GetFilteredContentByWiki(string wikiName, string text)
        {
            // With no wiki there is nothing to filter on, and a null result adds no items.
            if (string.IsNullOrEmpty(wikiName))
            {
                return null;
            }

            List<IMetaSearchInfo> searchInfos = new List<IMetaSearchInfo>();
            if (!string.IsNullOrEmpty(text))
            {
                // An empty typed text adds no name filter, so the first MaxItemRequested pages of
                // the wiki are returned.
                searchInfos.Add(new MetaSearchInfo(MetaValueTypes.String, "Name", text, SearchCondition.Contains));
            }

            searchInfos.Add(new MetaSearchInfo(MetaValueTypes.String, "Wiki", wikiName, SearchCondition.Equals));
            
            // The start index is fixed at 0, so the combo only ever gets the first
            // MaxItemRequested matches, sorted by name ascending.
            IList filteredContents = this.Manager.GetContent(0, MaxItemRequested, "Name ASC", searchInfos.ToArray());
            List<string> names = new List<string>(filteredContents.Count);

            foreach (IContent item in filteredContents)
            {
                // The Name meta field of each content item is cast to string.
                names.Add((string)item.GetMetaData("Name"));
            }

            return names;
        }

        /// <summary>
        /// Looked up by ID in the template container on each access, as are the other template
        /// controls below.
        /// </summary>
        public RadComboBox PagesList
        {
            get { return this.Container.GetControl<RadComboBox>("pagesList", true); }
        }

        public RadComboBox WikiList
        {
            get { return this.Container.GetControl<RadComboBox>("wikiList", true); }
        }

        public HtmlGenericControl PagesListContainer
        {
            get { return this.Container.GetControl<HtmlGenericControl>("pagesListCnt", true); }
        }

        public HtmlGenericControl WikiListContainer
        {
            get { return this.Container.GetControl<HtmlGenericControl>("wikiListCnt", true); }
        }

        public ITextControl PageName
        {
            get { return this.Container.GetControl<ITextControl>("pageName", true); }
        }

        public IEditableTextControl PageTxt
        {
            get { return this.Container.GetControl<IEditableTextControl>("pageTxt", true); }
        }
    }
}
