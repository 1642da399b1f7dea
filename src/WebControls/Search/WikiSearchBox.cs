/*
 * Renders a wiki search box in which the user picks a field from a list and enters words, either
 * in a plain text box or in a load-on-demand combo box that suggests matching tags, categories or
 * content values. During setup, InitializeSearch fills the inputs and wires the button and
 * suggestion events. It takes the inherited initial search criteria when there are any, and
 * otherwise the tag id or search query from the query string. When the button fires, the chosen
 * field decides whether a keyword, tag or generic filter query string is built, and
 * NavigateFilterCommand redirects with old search keys stripped. DisplayAutoCompleteList decides
 * both which input is shown and which one is read.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using Telerik.Cms.Engine;
using Telerik.Cms.Web.UI;
using Telerik.Framework;
using Telerik.Cms.Web;
using System.ComponentModel;
using System.Collections;
using Telerik.Security;
using Telerik.Versioning;
using Telerik.Personalization;
using Telerik.Web.UI;

namespace Telerik.Wiki.WebControls.Search
{
    public class WikiSearchBox : FilterableContentControl
    {
        /// <summary>
        /// Query string key for the keyword search text; BuildKeywordQuery writes it and
        /// NavigateFilterCommand strips it before every redirect.
        /// </summary>
        protected const string SearchQueryKey = "SearchQuery";

        /// <summary>
        /// Query string key for the index catalogue name; it is written next to the search text for
        /// keyword searches and stripped on redirect.
        /// </summary>
        protected const string IndexCatalogueKey = "IndexCatalogue";

        private const string layoutTemplateName = "Telerik.Wiki.Resources.ControlTemplates.Frontend.WikiSearchBox.ascx";

        /// <summary>
        /// Fallback for MaxItemRequested when nothing is stored in view state.
        /// </summary>
        protected const int DefaultMaxItemRequested = 10;

        #region Properties

        /// <summary>
        /// Backing field kept in control state rather than view state; SaveControlState and
        /// LoadControlState carry it between requests.
        /// </summary>
        protected string indexCatalogue;
        [WebEditor("Telerik.Wiki.WebControls.IndexingServicesPicker, Telerik.Wiki")]
        [System.ComponentModel.Category("Results")]
        public string IndexCatalogue
        {
            get { return indexCatalogue; }
            set { indexCatalogue = value; }
        }

        /// <summary>
        /// Gets or sets the key name used to fetch the id of a
        /// <see cref="ITag"/> object that will be searched.
        /// </summary>
        [System.ComponentModel.Category("QueryString Keys")]
        [System.ComponentModel.DefaultValue(null)]
        public virtual string TagItemKey
        {
            get
            {
                object value = ViewState["TagKey"];
                // With nothing stored, the query string key falls back to "CntTagID"; the same key
                // is read in InitializeSearch, written in BuildTagQuery and stripped in
                // NavigateFilterCommand.
                if (value == null)
                {
                    return "CntTagID";
                }
                return (string)value;
            }
            set { ViewState["TagKey"] = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating the max item count. The control uses the value
        /// to limit the number of suggested tags, categories and content items.
        /// </summary>
        public virtual int MaxItemRequested
        {
            get
            {
                object value = ViewState["MaxItemRequested"];
                // Unset means 10; GetTags, GetCategories and GetFilteredContentByWiki all cap
                // their suggestion lists with this value.
                if (value != null)
                    return (int)value;
                return DefaultMaxItemRequested;
            }
            set { ViewState["MaxItemRequested"] = value; }
        }

        #endregion

        #region Template-processing-related

        [Browsable(false)]
        public override string LayoutTemplateName
        {
            get { return layoutTemplateName; }
        }

        [Browsable(false)]
        [WebSysTemplate("Telerik.Wiki.Resources.ControlTemplates.Frontend.WikiSearchBox.ascx",
            "WikiSearchBox_Template_Desc", "/Wiki/", true, "2009-07-31")]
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

        protected override object SaveControlState()
        {
            // Slot 0 holds the base state and slot 1 the catalogue name; LoadControlState unpacks
            // them by the same positions, so the two methods must change together.
            object[] state = new object[2];

            state[0] = base.SaveControlState();
            state[1] = indexCatalogue;
            return state;

        }

        protected override void LoadControlState(object savedState)
        {
            // A null saved state leaves both the base state and indexCatalogue untouched.
            if (savedState != null)
            {
                object[] state = (object[])savedState;
                base.LoadControlState(state[0]);
                indexCatalogue = (string)state[1];
            }
        }

        protected override void InitializeControls(Control controlContainer)
        {
            base.InitializeControls(controlContainer);
            // Search setup runs after the base has built the template, because it reads the
            // template's child controls.
            InitializeSearch();
            // The stylesheet link is tied to the runtime type of this control, so a subclass
            // passes its own type.
            CssFileLink1.AssemblyInfo = this.GetType();
        }

        protected virtual void InitializeSearch()
        {
            if (DesignMode)
            {
                SearchWordsList.Visible = false;
                JsContainer.Visible = false;
            }

            // These handlers are attached on every initialization, since the control tree is
            // rebuilt on each request.
            SearchButton.Command += new CommandEventHandler(SearchButton_Command);
            // Load on demand makes the combo box ask the server for its items, which arrive
            // through SearchWordsList_ItemsRequested.
            SearchWordsList.EnableLoadOnDemand = true;
            SearchWordsList.EnableItemCaching = true;
            SearchWordsList.ItemsRequested += new RadComboBoxItemsRequestedEventHandler(SearchWordsList_ItemsRequested);
            //If the InitialMetaSearchInfo is not null then a search results control should already be on the page.
            //In such case do not process QueryStrings - they should be for the results control.
            if (initialMetaSearchInfo != null && initialMetaSearchInfo.Length > 0)
            {
                IMetaSearchInfo info = initialMetaSearchInfo[0];
                // The selection is cleared first so that only the item whose value equals info.Key
                // ends up selected; if no item matches, nothing is selected.
                SearchFields.SelectedIndex = -1;
                foreach (ListItem item in SearchFields.Items)
                {
                    if (item.Value == info.Key)
                    {
                        item.Selected = true;
                        break;
                    }
                }

                // The field must already be selected here, because DisplayAutoCompleteList reads
                // SearchFields.SelectedValue to pick the input that gets the text.
                if (DisplayAutoCompleteList())
                {
                    SearchWordsList.Text = info.Value.ToString();
                }
                else
                {
                    SearchWords.Text = info.Value.ToString();
                }
            }
            else
            {
                // The tag id key is checked before the search query key, so when both are present
                // the tag wins.
                if (!string.IsNullOrEmpty(Context.Request.QueryString[TagItemKey]))
                {
                    // Selecting the tag field also makes DisplayAutoCompleteList return true, so
                    // the combo box is the input that gets the tag name.
                    SearchFields.SelectedValue = TagValue;

                    string tagID = Context.Request.QueryString[TagItemKey];
                    Guid id = Guid.Empty;
                    // Text that is not a GUID throws here; the empty catch keeps id as Guid.Empty,
                    // so the lookup below is skipped and the combo box stays empty.
                    try
                    {
                        id = new Guid(tagID);
                    }
                    catch
                    { }

                    if (id != Guid.Empty)
                    {
                        ITag tag = Manager.GetTag(id);
                        if (tag != null)
                        {
                            SearchWordsList.Text = tag.TagName;
                            return;
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(Context.Request.QueryString[SearchQueryKey]))
                {
                    SearchFields.SelectedValue = KeywordValue;
                    SearchWords.Text = Context.Request.QueryString[SearchQueryKey];
                }
            }
        }

        /// <summary>
        /// The visibility switch runs at pre-render so it reflects the field selection after
        /// postback events such as a changed field have been handled.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            ShowSearchWordsControl();
        }

        protected virtual void SearchButton_Command(object sender, CommandEventArgs e)
        {
            string searchField = SearchFields.SelectedValue;
            // The query is read from whichever input DisplayAutoCompleteList selects and is
            // trimmed, so input of only spaces counts as empty.
            string query = GetSearchQuery().Trim();
            if (!string.IsNullOrEmpty(query))
            {
                // The keyword and generic filter paths use the URL-encoded query, while the tag
                // path passes the raw name, looks it up by name and encodes it for its fallback.
                string encoded = Context.Server.UrlEncode(query);
                string queryString;
                if (searchField == KeywordValue)
                {
                    // Example: with IndexCatalogue "Docs" and the query "wiki page", encoding
                    // gives "wiki+page" and the query string becomes
                    // "IndexCatalogue=Docs&SearchQuery=wiki+page".
                    queryString = BuildKeywordQuery(encoded);
                }
                else if (searchField == TagValue)
                {
                    queryString = BuildTagQuery(query);
                }
                else
                {
                    // Any other field becomes a "field:value" expression, for example
                    // "Author:john", which is also kept in the inherited filterExpression field
                    // before it is wrapped by GetFilterListCommand.
                    filterExpression = BuildFilterExpression(searchField, encoded);
                    queryString = GetFilterListCommand(filterExpression);
                }

                NavigateFilterCommand(queryString);
            }
            else
            {
                // An empty query still redirects, but with no new query string, so the old search
                // keys are only removed from the URL.
                NavigateFilterCommand(null);
            }
        }

        protected void SearchWordsList_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            // The field to suggest for arrives in the combo box request context under
            // "searchField"; its value selects how the results are read.
            string metadata = e.Context["searchField"] as string;
            // The list's element type depends on the field: ITag for tags, ICategory for
            // categories, and IContent for any other field, which the loops below cast to.
            IList results = GetFilteredContentByWiki(metadata, e.Text);
            if (results != null)
            {
                if (metadata == TagValue)
                {
                    foreach (ITag tag in results)
                    {
                        string text = tag.TagName;
                        RadComboBoxItem item = new RadComboBoxItem(text);
                        SearchWordsList.Items.Add(item);
                    }
                }
                else if (metadata == CategoryValue)
                {
                    foreach (ICategory category in results)
                    {
                        string text = category.CategoryName;
                        RadComboBoxItem item = new RadComboBoxItem(text);
                        SearchWordsList.Items.Add(item);
                    }
                }
                else
                {
                    foreach (IContent content in results)
                    {
                        // For content items, the suggestion text is the item's own value for the
                        // requested metadata field.
                        string text = (string)content.GetMetaData(metadata);
                        RadComboBoxItem item = new RadComboBoxItem(text);
                        SearchWordsList.Items.Add(item);
                    }
                }

                // Call DataBind() to re-build the item collection.
                SearchWordsList.DataBind();
            }
        }

        protected IList GetFilteredContentByWiki(string metaData, string text)
        {
            // Tags and categories are filtered in memory by name prefix, while other fields are
            // queried through the manager.
            if (metaData == TagValue)
            {
                return GetTags(text);
            }
            else if (metaData == CategoryValue)
            {
                return GetCategories(text);
            }

            List<IMetaSearchInfo> infos = new List<IMetaSearchInfo>();
            // Empty text adds no condition, so the call returns the first MaxItemRequested items
            // sorted by the field; otherwise it adds a string Like condition on that field.
            if (!string.IsNullOrEmpty(text))
            {
                infos.Add(new MetaSearchInfo(MetaValueTypes.String, metaData, text, SearchCondition.Like));
            }

            // The sort string is the field name plus " ASC", for example "Title ASC", and the
            // items start at index 0.
            return Manager.GetContent(0, this.MaxItemRequested, metaData + " ASC", infos.ToArray());
        }

        protected IList GetTags(string text)
        {
            // Empty or null text matches every tag, so the first MaxItemRequested tags in source
            // order are returned.
            bool allResults = string.IsNullOrEmpty(text);
            // Every tag is loaded first and filtered here, so the cost grows with the total tag
            // count and not with the limit.
            IList source = Manager.GetTags(null, null, false);
            int count = source.Count;
            int maxCount = MaxItemRequested;

            IList result = new List<ITag>(maxCount);
            // The loop stops once maxCount matches are collected.
            for (int i = 0; i < count && result.Count < maxCount; i++)
            {
                ITag tag = source[i] as ITag;
                // The prefix match ignores case using the invariant culture; for example "we"
                // matches "Web" and "weather" but not "new web".
                if (allResults || tag.TagName.StartsWith(text, StringComparison.InvariantCultureIgnoreCase))
                {
                    result.Add(tag);
                }
            }
            return result;
        }

        protected IList GetCategories(string text)
        {
            // As in GetTags, empty text returns the first categories up to the limit, and other
            // text keeps only names that begin with it, ignoring case.
            bool allResults = string.IsNullOrEmpty(text);
            IList source = Manager.GetCategories(true, false);
            int count = source.Count;
            int maxCount = MaxItemRequested;

            IList result = new List<ICategory>(maxCount);
            // Same bound as GetTags: at most maxCount categories are collected.
            for (int i = 0; i < count && result.Count < maxCount; i++)
            {
                ICategory category = source[i] as ICategory;
                if (allResults || category.CategoryName.StartsWith(text, StringComparison.InvariantCultureIgnoreCase))
                {
                    result.Add(category);
                }
            }
            return result;
        }

        protected void ShowSearchWordsControl()
        {
            // Exactly one of the two inputs gets display "none", and the other gets no display
            // value, so it is shown.
            bool displayList = DisplayAutoCompleteList();
            string hide = "none", display = null;
            // set the Style.Display = ""/"none" instead of Visible = true/false
            ((WebControl)SearchWords).Style[HtmlTextWriterStyle.Display] = displayList ? hide : display;
            // Both inputs stay in the rendered page, so whichever one holds the text is still
            // posted back.
            SearchWordsList.Style[HtmlTextWriterStyle.Display] = displayList ? display : hide;
        }

        protected virtual string GetSearchQuery()
        {
            // The same test as ShowSearchWordsControl is used, so the input that is read is always
            // the one that was shown for the selected field.
            if (DisplayAutoCompleteList())
            {
                return SearchWordsList.Text;
            }
            else
            {
                return SearchWords.Text;
            }
        }

        protected virtual bool DisplayAutoCompleteList()
        {
            // Tag, category and wiki fields use the suggestion combo box; every other field,
            // including keyword, uses the plain text box.
            return SearchFields.SelectedValue == TagValue || SearchFields.SelectedValue == CategoryValue || SearchFields.SelectedValue == WikiValue;
        }

        protected string BuildKeywordQuery(string query)
        {
            // The query is inserted as given, so callers pass it already URL-encoded;
            // IndexCatalogue is inserted without encoding.
            return string.Format("{0}={1}&{2}={3}", IndexCatalogueKey, IndexCatalogue, SearchQueryKey, query);
        }

        protected string BuildTagQuery(string tagName)
        {
            ITag tag = Manager.GetTag(tagName);
            if (tag != null)
            {
                // If the name of a tag actually exists, use it - provides nicer URLs.
                return String.Format("{0}={1}", TagItemKey, tag.ID);
            }

            // An unknown tag name falls back to a filter expression such as "Tag:name" built from
            // the URL-encoded name.
            return GetFilterListCommand(BuildFilterExpression(TagValue, Context.Server.UrlEncode(tagName)));
        }

        protected string BuildFilterExpression(string metaData, string query)
        {
            // Example: the field "Tag" and the query "web" give "Tag:web".
            return String.Format("{0}:{1}", metaData, query);
        }

        private void NavigateFilterCommand(string queryString)
        {
            // Without an HTTP context, for example outside a request, no redirect takes place.
            if (HttpContext.Current != null)
            {
                string url = null;
                // Only an app-relative ResultUrl such as "~/search.aspx" is used, after being
                // turned into an absolute path; any other ResultUrl falls back to the current raw
                // URL.
                if (!string.IsNullOrEmpty(ResultUrl) && VirtualPathUtility.IsAppRelative(ResultUrl))
                {
                    url = VirtualPathUtility.ToAbsolute(ResultUrl);
                }

                if (string.IsNullOrEmpty(url))
                {
                    url = Context.Request.RawUrl;
                }

                // All four search keys are removed first, so a new search replaces the old keys
                // instead of adding to them.
                url = Telerik.Framework.Web.ControlUtils.RemoveQueryStringKey(url, FilterExpressionQueryKey);
                url = Telerik.Framework.Web.ControlUtils.RemoveQueryStringKey(url, SearchQueryKey);
                url = Telerik.Framework.Web.ControlUtils.RemoveQueryStringKey(url, IndexCatalogueKey);
                url = Telerik.Framework.Web.ControlUtils.RemoveQueryStringKey(url, TagItemKey);

                string redirect;
                if (string.IsNullOrEmpty(queryString))
                {
                    redirect = url;
                }
                else
                {
                    // Example: "/wiki/search.aspx?lang=en" already has a query, so
                    // "SearchQuery=web" is joined with "&", giving
                    // "/wiki/search.aspx?lang=en&SearchQuery=web".
                    string querySeparator = "?";
                    if (url.Contains("?"))
                    {
                        querySeparator = "&";
                    }

                    redirect = string.Format("{0}{1}{2}", url, querySeparator, queryString);
                }

                redirect = UrlHelper.ResolveUrl(redirect);
                // Response.Redirect with one argument ends the current response, so no code after
                // this call runs for the request.
                HttpContext.Current.Response.Redirect(redirect);
            }
        }

        protected virtual string GetFilterListCommand(string filter)
        {
            // Wraps a filter expression as a single query string pair under the inherited filter
            // expression key.
            return string.Format("{0}={1}", FilterExpressionQueryKey, filter);
        }

        #region Template Components

        /// <summary>
        /// Each template part is looked up by its ID in the container every time it is read;
        /// nothing is cached.
        /// </summary>
        protected virtual IButtonControl SearchButton
        {
            get { return Container.GetControl<IButtonControl>("searchButton",true); }
        }

        protected virtual ListControl SearchFields
        {
            get { return Container.GetControl<ListControl>("searchField",true); }
        }

        protected virtual ITextControl SearchWords
        {
            get { return Container.GetControl<ITextControl>("searchWords", true); }
        }

        protected virtual ITextControl SearchFieldLabel
        {
            get { return Container.GetControl<ITextControl>("searchFieldLabel", false); } // optional
        }

        protected virtual ITextControl FilterExpressionField
        {
            // The control is fetched as a plain Control and then cast, so a template control with
            // this ID that does not implement ITextControl fails on the cast.
            get { return (ITextControl)Container.GetControl<Control>("FilterExpressionField", true); }
        }

        protected virtual RadComboBox SearchWordsList
        {
            get { return Container.GetControl<RadComboBox>("searchWordsList", true); }
        }
        protected virtual Control JsContainer
        {
            get { return Container.GetControl<Control>("jsContainer", true); }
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
