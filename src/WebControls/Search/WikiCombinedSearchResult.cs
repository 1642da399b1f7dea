/*
 * Shows one of three result views in a MultiView, chosen per request. A tag ID in the request
 * selects a content view of tagged items with an optional stats line. Otherwise a "SearchQuery"
 * value selects the common search result, which uses the index catalogue. Failing both, the wiki
 * search result is shown. The provider name, tag key and result URL live in view state, and the
 * index catalogue in control state.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Cms.Engine.WebControls;
using Telerik.Cms.Web.UI;
using Telerik.Search.WebControls;

namespace Telerik.Wiki.WebControls.Search
{
    public class WikiCombinedSearchResult : SimpleControl
    {
        /// <summary>
        /// Overwritten on every initialization by SetSearchResultType.
        /// </summary>
        protected SearchResultType resultType = SearchResultType.WikiSearchResult;

        private const string layoutTemplateName = "Telerik.Wiki.Resources.ControlTemplates.Frontend.WikiCombinedSearchResult.ascx";
        protected string indexCatalogue;

        /// <summary>
        /// The member order is the MultiView view index, because the value is cast to
        /// ActiveViewIndex: ContentView is 0, CommonSearchResult 1 and WikiSearchResult 2.
        /// Reordering the members changes which view is shown.
        /// </summary>
        public enum SearchResultType
        {
            ContentView,
            CommonSearchResult,
            WikiSearchResult
        }

        [Category("Wiki"), WebEditor("Telerik.Wiki.WebControls.IndexingServicesPicker, Telerik.Wiki")]
        public string IndexCatalogue
        {
            get { return this.indexCatalogue; }
            set { this.indexCatalogue = value; }
        }

        [Category("QueryString Keys")]
        [DefaultValue(null)]
        public virtual string TagItemKey
        {
            get
            {
                object state = this.ViewState["TagKey"];
                if (state == null)
                    return "CntTagID";
                return (string)state;
            }
            set { this.ViewState["TagKey"] = value; }
        }

        [Category("Results"), WebEditor("Telerik.Cms.Web.UI.UrlEditorWrapper, Telerik.Cms")]
        public string ResultUrl
        {
            get
            {
                // Returns null when no URL was stored.
                object url = this.ViewState["ResultUrl"];
                if (url != null)
                    return (string)url;
                return null;
            }
            set
            {
                this.ViewState["ResultUrl"] = value;
            }
        }

        [Browsable(false)]
        public override Type AssemblyInfo
        {
            get
            {
                return base.AssemblyInfo;
            }
            set
            {
                base.AssemblyInfo = value;
            }
        }
        [Browsable(false)]
        public override Type LocalizationAssemblyInfo
        {
            get
            {
                return base.LocalizationAssemblyInfo;
            }
            set
            {
                base.LocalizationAssemblyInfo = value;
            }
        }
        [Category("Data")]
        public string ProviderName
        {
            get
            {
                object providerName = ViewState["ProviderName"];
                if (providerName != null)
                    return (string)providerName;
                return WikiManager.DefaultContentProvider;
            }
            set
            {
                ViewState["ProviderName"] = value;
            }
        }


        [Browsable(false)]
        public override string LayoutTemplateName
        {
            get { return layoutTemplateName; }
        }

        [WebSysTemplate(layoutTemplateName, "WikiCombinedSearchResult_Template_Desc", "/Wiki/", true, "2009-07-31")]
        [Browsable(false)]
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

        protected override void InitializeControls(Control controlContainer)
        {
            base.InitializeControls(controlContainer);
            // Must run before ActiveViewIndex is assigned below, since it sets resultType.
            this.SetSearchResultType();
            // Every child view is configured, whichever one ends up active.
            this.ContentViewResult.BehaviorMode = Telerik.Cms.Engine.WebControls.ContentView.BehaviorModes.ShowSingle;
            this.ContentViewResult.BookmarkEnabled = false;
            this.ContentViewResult.ProviderName = this.ProviderName;
            // Opening a tagged item uses the same result URL as the wiki search result.
            this.ContentViewResult.SingleItemUrl = this.ResultUrl;
            // For example, a request carrying a tag ID gives ContentView, which is view 0.
            this.ResultTypes.ActiveViewIndex = (int)this.resultType;
            this.WikiSearchResult.ResultUrl = this.ResultUrl;
            this.CommonSearchResult.IndexCatalogue = this.indexCatalogue;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            if (this.Page != null)
            {
                this.Page.RegisterRequiresControlState(this);
            }
        }

        protected override object SaveControlState()
        {
            object[] state = { base.SaveControlState(), this.indexCatalogue };
            return state;
        }


        protected override void LoadControlState(object savedState)
        {
            object[] state = (object[])savedState;
            base.LoadControlState(state[0]);
            this.indexCatalogue = (string)state[1];
        }

        public override void RenderBeginTag(HtmlTextWriter writer)
        {
        }
        public override void RenderEndTag(HtmlTextWriter writer)
        {
        }

        protected void SetSearchResultType()
        {
            // The request indexer looks through the query string, form, cookies and server
            // variables. A tag ID takes priority, so a request carrying both a tag ID and
            // SearchQuery shows the content view.
            if (!string.IsNullOrEmpty(this.Context.Request[this.TagItemKey]))
            {
                this.resultType = SearchResultType.ContentView;
                // The stats control is optional in the template, so a null lookup skips the stats
                // text.
                if (this.ContentViewResultStats != null)
                {
                    WikiManager manager = new WikiManager(this.ProviderName);
                    // A value that is not a GUID, or the ID of no tag, shows no stats.
                    Guid tagID;
                    Telerik.Cms.Engine.ITag tag = Guid.TryParse(this.Context.Request[this.TagItemKey], out tagID) ? manager.Content.GetTag(tagID) : null;
                    if (tag != null)
                        this.ContentViewResultStats.Text = String.Format(Resources.Messages.TagResultsStats, tag.TagName);
                }
            }
            else if (!string.IsNullOrEmpty(this.Context.Request["SearchQuery"]))
            {
                // Only reached when no tag ID is present.
                this.resultType = SearchResultType.CommonSearchResult;
            }
            else
                this.resultType = SearchResultType.WikiSearchResult;
        }

        protected virtual MultiView ResultTypes
        {
            get
            {
                return this.Container.GetControl<MultiView>("resultTypes", true);
            }
        }

        protected virtual WikiSearchResult WikiSearchResult
        {
            get
            {
                return this.Container.GetControl<WikiSearchResult>("wikiSearchResult", true);
            }
        }

        protected virtual Telerik.Search.WebControls.SearchResult CommonSearchResult
        {
            get
            {
                return this.Container.GetControl<Telerik.Search.WebControls.SearchResult>("commonSearchResult", true);
            }
        }

        protected virtual Telerik.Cms.Engine.WebControls.ContentView ContentViewResult
        {
            get
            {
                return this.Container.GetControl<Telerik.Cms.Engine.WebControls.ContentView>("contentViewResult", true);
            }
        }

        /// <summary>
        /// Can be null when the template has no control with this ID, as SetSearchResultType
        /// allows.
        /// </summary>
        protected virtual ITextControl ContentViewResultStats
        {
            get
            {
                return this.Container.GetControl<ITextControl>("ContentViewResultStats", false);
            }
        }
    }
}
