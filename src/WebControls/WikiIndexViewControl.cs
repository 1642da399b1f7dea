/*
 * Shows stored wiki index settings read-only. It instantiates its template and puts the saved page
 * URL into a text control, or a not-set message when the URL is empty. InitializeSettings must run
 * before child controls are created, because CreateChildControls reads the settings directly.
 */
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;
using Telerik.Wiki.Resources;

using Telerik.Cms.Web.UI;
using Telerik.Framework.Search;
using Telerik.Wiki.Security;
using Telerik.Wiki.Data;
using Telerik.Framework.Web;

namespace Telerik.Wiki.WebControls
{
    public class WikiIndexViewControl : CompositeControl, ISearchViewControl
    {
        protected class DefaultTemplate : ITemplate
        {
            public void InstantiateIn(Control container)
            {

            }
        }

        protected class ControlContainer : GenericContainer
        {
            public ITextControl ResultsPageUrl
            {
                get
                {
                    return GetControl<ITextControl>("resultsPageUrl", true);
                }
            }
        }


        private const string layoutTemplateName = "Telerik.Wiki.Resources.ControlTemplates.Backend.WikiIndexViewSettingsControl.ascx";

        private ControlContainer container;
        private ITemplate itemTemplate;

        private IDictionary<string, string> settings;

        protected virtual string LayoutTemplateName
        {
            get { return layoutTemplateName; }
        }

        private string layoutTemplatePath;
        [WebSysTemplate(layoutTemplateName, "WikiIndexViewControl_Template_Desc", "/Wiki/", true, "2009-07-31")]
        public string TemplatePath
        {
            get
            {
                return layoutTemplatePath;
            }
            set
            {
                layoutTemplatePath = value;
            }
        }

        public ITemplate ItemTemplate
        {
            get
            {
                if (itemTemplate == null)
                {
                    // Resolved once and cached, with an empty provider name; TemplatePath must be
                    // set before first access.
                    this.itemTemplate = ControlUtils.GetTemplate(TemplatePath, LayoutTemplateName, GetType(), GetType(), GetType(), "");
                }
                return this.itemTemplate;
            }
        }

        protected override void CreateChildControls()
        {
            this.container = new ControlContainer();
            this.ItemTemplate.InstantiateIn(this.container);

            // A null settings dictionary, or one without "WikiPageUrl", throws here.
            this.container.ResultsPageUrl.Text = GetValue("WikiPageUrl", settings["WikiPageUrl"]);

            this.Controls.Add(container);
        }

        /// <summary>
        /// Formats a setting for display, and handles only "WikiPageUrl". Any other key gives an
        /// empty string.
        /// </summary>
        private string GetValue(string key, string value)
        {
            switch (key)
            {
                case "WikiPageUrl":
                    // A null or empty URL is shown as the localized not-set message, not as a
                    // blank.
                    if (!string.IsNullOrEmpty(value))
                        return value;
                    else
                        return Messages.NotSet;
            }
            return "";
        }

        public void InitializeSettings(System.Collections.Generic.IDictionary<string, string> settings)
        {
            this.settings = settings;
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }
    }
}
