/*
 * Shows the content that matches the inherited initial search criteria as a paged list of links,
 * along with a line of result statistics. InitializeControls gets the current page of matches from
 * SearchContent, computes the page count from the total, fills the statistics text and binds the
 * repeater. SearchContent turns each content item into a name and URL pair, with the URL built
 * from the results page URL. Page changes are stored in view state by Pager_SelectedPageChanged,
 * and the control tree is marked for rebuilding.
 */
using System;
using System.Collections.Generic;
using Telerik.Cms.Engine;
using System.Web.UI.WebControls;
using Telerik.Cms.Web.UI;
using System.Web.UI;
using System.Collections;
using System.ComponentModel;
using Telerik.Cms.Web;
using Telerik.Wiki.Resources;
using Telerik.Cms;

namespace Telerik.Wiki.WebControls.Search
{
    public class WikiSearchResult : FilterableContentControl
    {
        #region Fields

        private const string WikiSearchMetaDataKey = "wikimetadata";
        private const string WikiSearchQueryKey = "wikiquery";

        private const string SearchPageKey = "pagewiki";

        private const string layoutTemplateName = "Telerik.Wiki.Resources.ControlTemplates.Frontend.WikiSearchResult.ascx";

        private string wikiMetaData;
        private string searchQuery;
        private int currentPage;

        private WikiManager wikiManager;

        #endregion


        #region Properties

        [System.ComponentModel.Category("Paging")]
        public PagerMode PagingMode
        {
            get
            {
                object value = ViewState["PagingMode"];
                if (value != null)
                    return (PagerMode)value;
                return PagerMode.Both;
            }
            set { ViewState["PagingMode"] = value; }
        }

        [System.ComponentModel.Category("Paging")]
        public int PostsPerPage
        {
            get
            {
                // Unset means 10 items per page; a stored value of 0 makes InitializeControls
                // report a single page.
                object value = ViewState["PostsPerPage"];
                if (value != null)
                    return (int)value;
                return 10;
            }
            set { ViewState["PostsPerPage"] = value; }
        }

        [System.ComponentModel.Category("Paging")]
        public bool AllowPaging
        {
            get
            {
                object value = ViewState["AllowPaging"];
                // Paging is on unless it has been turned off explicitly.
                if (value == null)
                    return true;
                return (bool)value;
            }
            set { ViewState["AllowPaging"] = value; }
        }

        protected virtual int CurrentPage
        {
            get
            {
                object value = ViewState["_CurrentPage"];
                // Pages are counted from 1; with nothing stored, the first page is shown.
                if (value == null)
                    return 1;

                return (int)value;
            }
            set
            {
                ViewState["_CurrentPage"] = value;
            }
        }

        #endregion

        #region Template-processing-related

        [System.ComponentModel.Browsable(false)]
        public override string LayoutTemplateName
        {
            get { return layoutTemplateName; }
        }

        [System.ComponentModel.Browsable(false)]
        [WebSysTemplate("Telerik.Wiki.Resources.ControlTemplates.Frontend.WikiSearchResult.ascx",
            "WikiSearchResult_Template_Desc", "/Wiki/", true, "2009-07-31")]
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

        #endregion

        protected WikiManager WikiManager
        {
            get
            {
                // The manager is created on first use with the control's provider name and then
                // reused for the rest of this control's life.
                if (wikiManager == null)
                {
                    wikiManager = new WikiManager(ProviderName);
                }

                return wikiManager;
            }
        }

        protected override void InitializeControls(Control controlContainer)
        {
            base.InitializeControls(controlContainer);
            wikiMetaData = Context.Request.QueryString[WikiSearchMetaDataKey];
            searchQuery = Context.Request.QueryString[WikiSearchQueryKey];
            if (searchQuery == null)
            {
                searchQuery = string.Empty;
            }
            CssFileLink1.AssemblyInfo = this.GetType();
            
            if (AllowPaging)
            {
                string page = Context.Request.QueryString[SearchPageKey];
                if (!string.IsNullOrEmpty(page) && !int.TryParse(page, out currentPage))
                {
                    currentPage = 0;
                }
            }

            int resultCount = 0;
            // The results are fetched before the pager is set up, because the page count depends
            // on the total that SearchContent returns.
            IList list = SearchContent(out resultCount);
            // Example: 25 results at 10 per page give Math.Ceiling(2.5) = 3 pages, and 0 results
            // give 0 pages.
            int pageCount = PostsPerPage == 0 ? 1 : (int)(Math.Ceiling((decimal)resultCount / PostsPerPage));
            // Ensures a page count of at least one whenever there are results.
            if (pageCount == 0 && resultCount > 0)
            {
                pageCount = 1;
            }

            string text = string.Empty;
            if (initialMetaSearchInfo != null && initialMetaSearchInfo.Length > 0)
            {
                // The search value is HTML-encoded before it is put into the statistics message,
                // so characters like "<" show as text.
                text = Context.Server.HtmlEncode(initialMetaSearchInfo[0].Value as string);
                if (initialMetaSearchInfo[0].Key == TagValue)
                {
                    // Tag and category messages take only the search value, while the generic
                    // message also takes the result count as its first argument.
                    ResultsStats.Text = string.Format(Messages.TagResultsStats, text);
                }
                else if (initialMetaSearchInfo[0].Key == CategoryValue)
                {
                    ResultsStats.Text = string.Format(Messages.CategoryResultsStats, text);
                }
                else
                {
                    ResultsStats.Text = string.Format(Messages.ResultsStats, resultCount, text);
                }
            }
            else
            {
                ResultsStats.Text = string.Empty;
            }

            ((Control)ResultsStats).EnableViewState = false;

            if (AllowPaging)
            {
                Pager1.SelectedPageChanged += new EventHandler<EventArgs>(Pager_SelectedPageChanged);
                Pager1.PageCount = pageCount;
            }

            ResultsList.ItemDataBound += new RepeaterItemEventHandler(ResultsList_ItemDataBound);
            ResultsList.DataSource = list;
            // A null list from SearchContent binds as an empty repeater.
            ResultsList.DataBind();
        }

        protected void ResultsList_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Only data rows carry a ContentInfo; header, footer and separator rows are skipped.
            if (e.Item.ItemType == ListItemType.Item ||
                e.Item.ItemType == ListItemType.AlternatingItem)
            {
                ContentInfo info = e.Item.DataItem as ContentInfo;
                if (info != null)
                {
                    HyperLink link = e.Item.FindControl("contentUrl") as HyperLink;
                    if (link != null)
                    {
                        link.Text = info.Name;
                        // The stored URL is resolved before it is given to the hyperlink.
                        link.NavigateUrl = UrlHelper.ResolveUrl(info.Url);
                    }
                }
            }
        }

        private void Pager_SelectedPageChanged(object sender, EventArgs e)
        {
            // The selected page goes into view state and the child controls are marked as not
            // created, so the tree is rebuilt using the new CurrentPage.
            CurrentPage = ((Pager)sender).SelectedPage;
            ChildControlsCreated = false;
        }

        #region SearchContent

        /// <summary>
        /// Returns the current page of content matching the initial search criteria.
        /// </summary>
        /// <param name="resultCount">The total number of matching items.</param>
        /// <returns></returns>
        protected System.Collections.IList SearchContent(out int resultCount)
        {
            resultCount = 0;
            if (initialMetaSearchInfo != null && initialMetaSearchInfo.Length > 0)
            {
                // The total is counted over all criteria, apart from the page slice fetched below.
                resultCount = Manager.ContentCount(initialMetaSearchInfo);
                // Example: page 3 at 10 per page starts at index (3 - 1) * 10 = 20.
                int firstIndex = ((CurrentPage - 1) * PostsPerPage);
                IList result = null;
                // Tag searches pass the first criterion's value as a string to a separate
                // GetContent overload, along with the full criteria array.
                if (initialMetaSearchInfo[0].Key == TagValue)
                {
                    result = Manager.GetContent(firstIndex, PostsPerPage, string.Empty
                        , (string)initialMetaSearchInfo[0].Value, null, null, null, initialMetaSearchInfo);
                }
                else
                {
                    result = Manager.GetContent(firstIndex, PostsPerPage, initialMetaSearchInfo);
                }

                if (result != null)
                {

                    string resultsUrl = this.WikiManager.GetPageUrl(ResultUrl);
                    // Every ".aspx" is removed from the results page URL before the content URL is
                    // appended; for example "/wiki.aspx" becomes "/wiki".
                    resultsUrl = resultsUrl.Replace(".aspx", "");


                    List<ContentInfo> list = new List<ContentInfo>(result.Count);
                    foreach (IContent c in result)
                    {
                        ContentInfo info = new ContentInfo();
                        // The link text is the item's "Name" metadata value, which is null when
                        // that value is not a string.
                        info.Name = c.GetMetaData("Name") as string;
                        info.Url = resultsUrl + Manager.Provider.GetContentUrl(c);
                        list.Add(info);
                    }
                    return list;
                }
            }

            // Null is returned both when there are no initial criteria and when the manager
            // returns no list.
            return null;
        }
        #endregion


        #region Public Enums

        public enum PagerMode
        {
            NextPrev,
            Numbers,
            Both
        }

        /// <summary>
        /// Carries only what the repeater's link needs: a display name and a URL.
        /// </summary>
        public class ContentInfo
        {
            public string Name
            {
                get;
                set;
            }

            public string Url
            {
                get;
                set;
            }
        }

        #endregion

        #region Template Components

        protected virtual Pager Pager1
        {
            get { return Container.GetControl<Pager>("pager1", true); }
        }

        protected virtual Repeater ResultsList
        {
            get { return Container.GetControl<Repeater>("rptResults", true); }
        }
        protected virtual ITextControl ResultsStats
        {
            get { return Container.GetControl<ITextControl>("ResultsStats",true); }
        }

            protected CssFileLink CssFileLink1
            {
                get
                {
                    return Container.GetControl<CssFileLink>("CssFileLink1", true);
                }
            }
        #endregion
    }
}
