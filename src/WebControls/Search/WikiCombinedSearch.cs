/*
 * Combines a search box and a search result, both taken from the layout template. At
 * initialization it hands both the same provider name and index catalogue. The index catalogue is
 * kept in control state, and the provider name and tag key in view state. No outer tag is
 * rendered.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Cms.Web.UI;
namespace Telerik.Wiki.WebControls.Search
{
    public class WikiCombinedSearch : SimpleControl
    {
        protected SearchResultType resultType = SearchResultType.WikiSearchResult;

        private const string layoutTemplateName = "Telerik.Wiki.Resources.ControlTemplates.Frontend.WikiCombinedSearch.ascx";
        protected string indexCatalogue;

        public enum SearchResultType
        {
            ContentView,
            CommonSearchResult,
            WikiSearchResult
        }

        #region Properties

        /// <summary>
        /// IndexingServicesPicker, used as this property's editor, reads it by reflection under the
        /// name "IndexCatalogue". Renaming the property would stop the picker from preselecting the
        /// stored catalogue.
        /// </summary>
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
                // Falls back to "CntTagID" until a value is stored; assigning null also gives the
                // default.
                if (state == null)
                    return "CntTagID";
                return (string)state;
            }
            set { this.ViewState["TagKey"] = value; }
        }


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

        [WebSysTemplate(layoutTemplateName, "WikiCombinedSearch_Template_Desc", "/Wiki/", true, "2009-07-31")]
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
        #endregion

        protected override void InitializeControls(Control controlContainer)
        {
            base.InitializeControls(controlContainer);
            // The chained assignment gives the box and the result the same provider name.
            this.SearchBox.ProviderName = this.SearchResult.ProviderName = this.ProviderName;
            // The field comes from control state on postback, so both children keep the catalogue
            // chosen at design time.
            this.SearchBox.IndexCatalogue = this.SearchResult.IndexCatalogue = this.indexCatalogue;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            if (this.Page != null)
            {
                // Without this registration, the catalogue would not be saved or restored by the
                // control-state methods below.
                this.Page.RegisterRequiresControlState(this);
            }
        }

        protected override object SaveControlState()
        {
            // Base state first, then the catalogue; LoadControlState depends on this order.
            object[] state = { base.SaveControlState(), this.indexCatalogue };
            return state;
        }


        protected override void LoadControlState(object savedState)
        {
            // Expects the two-element array written by SaveControlState.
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


        protected virtual WikiSearchBox SearchBox
        {
            get
            {
                // Looked up by the ID "searchBox" in the instantiated layout template on each
                // access.
                return this.Container.GetControl<WikiSearchBox>("searchBox", true);
            }
        }

        protected virtual WikiCombinedSearchResult SearchResult
        {
            get
            {
                // Looked up by the ID "searchResult", the nested result control configured in
                // InitializeControls.
                return this.Container.GetControl<WikiCombinedSearchResult>("searchResult", true);
            }
        }
    }
}
