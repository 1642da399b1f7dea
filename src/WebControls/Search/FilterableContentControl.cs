/*
 * Reads a filter expression from the "filterexpression" query string when controls are
 * initialized. It parses the expression into meta search criteria held in initialMetaSearchInfo
 * for derived controls. Fields the content manager knows as meta keys keep their value type and
 * match with Contains. "Tag" matches with StartsWith. Any other field is a string matched with
 * Contains. The result URL survives postbacks through control state. The content manager and
 * filter builder are created on first use, and no outer tag is rendered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms.Engine;
using Telerik.Cms.Engine.ContentViewFiltering;
using Telerik.Cms.Web.UI;

namespace Telerik.Wiki.WebControls.Search
{
    public class FilterableContentControl : SimpleControl, IFilterableContentControl
    {
        protected const string KeywordValue = "Keyword";
        /// <summary>
        /// The one field name that ParseFilterQuery special-cases, matching it with StartsWith when
        /// it is not a meta key.
        /// </summary>
        protected const string TagValue = "Tag";
        protected const string CategoryValue = "Category";
        protected const string WikiValue = "Wiki";

        protected const string FilterExpressionQueryKey = "filterexpression";

        /// <summary>
        /// An expression looks like "Tag:abc;Title:foo": parts are split on ";" and each part is
        /// split on ":" into field and value.
        /// </summary>
        protected static readonly string[] QueryPartSeparators = new string[] { ";" };
        protected static readonly string[] QueryExpressionSeparators = new string[] { ":" };

        /// <summary>
        /// Persisted through control state, not view state, so it is kept even when view state is
        /// off.
        /// </summary>
        private string searchResultsUrl;
        protected string filterExpression;

        private ContentFilterBuilder filterBuilder;
        private ContentManager contentManager;

        /// <summary>
        /// Stays null until a non-empty query arrives. It becomes an empty array when no part of
        /// the query yields a criterion.
        /// </summary>
        protected IMetaSearchInfo[] initialMetaSearchInfo;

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
        [Browsable(false)]
        public string FilterExpression
        {
            get
            {
                return this.filterExpression;
            }
            set
            {
                this.filterExpression = value;
            }
        }

        public string ProviderName
        {
            get
            {
                object providerName = ViewState["ProviderName"];
                if (providerName != null)
                    return (string)providerName;
                // Falls back to the wiki default provider when none was stored.
                return WikiManager.DefaultContentProvider;
            }
            set
            {
                ViewState["ProviderName"] = value;
            }
        }

        [Category("Results"), WebEditor("Telerik.Cms.Web.UI.UrlEditorWrapper, Telerik.Cms")]
        public string ResultUrl
        {
            get { return this.searchResultsUrl; }
            set { this.searchResultsUrl = value; }
        }

        protected virtual ContentFilterBuilder FilterBuilder
        {
            get
            {
                if (this.filterBuilder == null)
                {
                    // The builder is given this control as its IFilterableContentControl.
                    this.filterBuilder = new ContentFilterBuilder(this);
                }
                return this.filterBuilder;
            }
        }

        protected virtual ContentManager Manager
        {
            get
            {
                if (this.contentManager == null)
                {
                    // Created once with the provider name current at first use, so a later
                    // ProviderName change does not affect it.
                    this.contentManager = new ContentManager(this.ProviderName);
                }
                return contentManager;
            }
        }

        protected override void InitializeControls(Control controlContainer)
        {
            base.InitializeControls(controlContainer);

            string query = this.Context.Request.QueryString[FilterExpressionQueryKey];
            if (!string.IsNullOrEmpty(query))
            {
                this.filterExpression = query;
                // Parsing runs only when the query string key is present and non-empty.
                ParseFilterQuery(query);
            }
        }

        protected void ParseFilterQuery(string query)
        {
            // Empty parts from ";;" or a trailing ";" are dropped.
            string[] parts = query.Split(QueryPartSeparators, StringSplitOptions.RemoveEmptyEntries);
            List<IMetaSearchInfo> metaSearchInfo = new List<IMetaSearchInfo>(parts.Length);
            foreach (string part in parts)
            {
                // Empty entries are kept here, so "Tag:" gives an empty value that is skipped
                // below. A part without ":" gives one element and is ignored. In "a:b:c", only "a"
                // and "b" are used.
                string[] expr = part.Split(QueryExpressionSeparators, StringSplitOptions.None);
                if (expr.Length > 1)
                {
                    string field = expr[0];
                    string filter = expr[1];
                    MetaSearchInfo msi;
                    if (!string.IsNullOrEmpty(filter))
                    {
                        // A meta key takes priority, so a meta key named "Tag" uses its own value
                        // type and Contains rather than StartsWith.
                        if (this.Manager.MetaKeys.ContainsKey(field))
                        {
                            IMetaInfo key = this.Manager.MetaKeys[field];
                            msi = new MetaSearchInfo(key.ValueType, field, filter, SearchCondition.Contains, JoinType.None);
                        }
                        else
                        {
                            if (field == TagValue)
                            {
                                msi = new MetaSearchInfo(MetaValueTypes.String, TagValue, filter, SearchCondition.StartsWith, JoinType.None);
                            }
                            else
                            {
                                msi = new MetaSearchInfo(MetaValueTypes.String, field, filter, SearchCondition.Contains, JoinType.None);
                            }
                        }
                        metaSearchInfo.Add(msi);
                    }
                }
            }
            // Replaces any criteria from an earlier parse.
            this.initialMetaSearchInfo = metaSearchInfo.ToArray();
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            if (Page != null)
            {
                // Registration makes ASP.NET call SaveControlState and LoadControlState for this
                // control.
                Page.RegisterRequiresControlState(this);
            }
        }


        protected override object SaveControlState()
        {
            // A two-element array: base state first, then the URL. LoadControlState reads it back
            // in the same order.
            object[] state = { base.SaveControlState(), this.searchResultsUrl };
            return state;
        }


        protected override void LoadControlState(object savedState)
        {
            // A null state leaves the current URL untouched.
            if (savedState != null)
            {
                object[] state = (object[])savedState;
                base.LoadControlState(state[0]);
                this.searchResultsUrl = (string)state[1];
            }
        }


        /// <summary>
        /// Both tag methods are empty, so only the child controls are rendered, with no wrapping
        /// element.
        /// </summary>
        public override void RenderBeginTag(HtmlTextWriter writer)
        { }
        public override void RenderEndTag(HtmlTextWriter writer)
        { }
    }
}
