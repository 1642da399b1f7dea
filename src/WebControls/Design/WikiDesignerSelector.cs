/*
 * Lets a page designer pick a wiki and, optionally, one of its pages, keeping the choice as two
 * strings that control state carries across postbacks. On postback, the radio buttons and the
 * WikiSelector combo boxes update wikiName or wikiPage and raise Changed. OnPreRender then pushes
 * both strings back into the child controls, derives WikiPageSelected from whether a page name is
 * set, and shows or hides the page list and option list. The radios are wired in
 * InitializeControls and the combo boxes in OnLoad, both before the postback change events fire.
 */
namespace Telerik.Wiki.WebControls.Design
{
    #region Using directives
    using System;
    using System.ComponentModel;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using Telerik.Cms.Web.UI;
    using Telerik.Cms.Engine.WebControls.Design;
    using Telerik.Cms.Engine;
    using Telerik.Web.UI;
	#endregion
    
    
    public class WikiDesignerSelector : SimpleControl
    {
        #region Template

        /// <summary>
        /// Gets the name of the ascx layout template.
        /// </summary>
        /// <value></value>
        private const string layoutTemplateName = "Telerik.Wiki.Resources.ControlTemplates.Backend.WikiDesignerSelector.ascx";

        /// <summary>
        /// Gets or sets the name of the ascx layout template.
        /// </summary>
        /// <value></value>
        public override string LayoutTemplateName
        {
            get
            {
                return layoutTemplateName;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the path to an .ascx file that is 
        /// used as a layout template for this control.
        /// </summary>
        [WebSysTemplate(
             WikiDesignerSelector.layoutTemplateName,
             "WikiDesignerSelector_Template_Desc",
             "/Wiki/",
             false, "2009-07-31")]
        public override string LayoutTemplatePath
        {
            get { return base.LayoutTemplatePath; }
            set { base.LayoutTemplatePath = value; }
        }


        /// <summary>
        /// Gets or sets the name of the Wiki.
        /// </summary>
        /// <value></value>
        public string WikiName
        {
            get
            {
                return this.wikiName;
            }
            set
            {
                this.wikiName = value;
            }
        }
        /// <summary>
        /// Kept in control state rather than ViewState, so it persists even when view state is
        /// disabled for this control.
        /// </summary>
        private string wikiName;


        /// <summary>
        /// Gets or sets the name of the selected wiki page.
        /// </summary>
        /// <value></value>
        public string WikiPage
        {
            get
            {
                return this.wikiPage;
            }
            set
            {
                this.wikiPage = value;
            }
        }
        /// <summary>
        /// Null or empty means no page is chosen; OnPreRender bases WikiPageSelected, the checked
        /// radio and the page list visibility on this.
        /// </summary>
        private string wikiPage;

        /// <summary>
        /// Gets or sets whether a wiki page has been selected.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if a wiki page has been selected; otherwise, <c>false</c>.
        /// </value>
        public bool WikiPageSelected
        {
            get
            {
                // A missing ViewState entry reads as false.
                object savedValue = this.ViewState["WikiPageSelected"];
                return
                  savedValue != null && (bool)savedValue;
            }
            set
            {
                this.ViewState["WikiPageSelected"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the text of the select wiki radio button.
        /// </summary>
        /// <value></value>
        public string SelectWikiText
        {
            get
            {
                // Returns null when never set; OnPreRender copies the value into the radio text as
                // it is.
                object savedValue = this.ViewState["SelectWikiText"];
                if (savedValue != null)
                    return (string)savedValue;
                return null;
            }
            set
            {
                this.ViewState["SelectWikiText"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the text of the select wiki page radio button.
        /// </summary>
        /// <value></value>
        public string SelectWikiItemText
        {
            get
            {
                object savedValue = this.ViewState["SelectWikiItemText"];
                if (savedValue != null)
                    return (string)savedValue;
                return null;
            }
            set
            {
                this.ViewState["SelectWikiItemText"] = value;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Handlers are stored in the control's Events list under ChangedKey instead of in a
        /// delegate field.
        /// </summary>
        public event EventHandler Changed
        {
            add
            {
                base.Events.AddHandler(ChangedKey, value);
            }
            remove
            {
                base.Events.RemoveHandler(ChangedKey, value);
            }
        }
        /// <summary>
        /// Static, so one key object serves every instance, while Events itself belongs to each
        /// instance and keeps their handlers apart.
        /// </summary>
        private static readonly Object ChangedKey = new Object();

        #endregion

        #region Construction

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // ASP.NET calls SaveControlState and LoadControlState only for registered controls, so
            // without this the wiki and page names would be lost on postback.
            if (this.Page != null)
            {
                this.Page.RegisterRequiresControlState(this);
            }
        }

        protected override object SaveControlState()
        {
            // The slot order is a contract with LoadControlState: 0 holds base state, 1 the wiki
            // name, 2 the page name.
            object[] states = new object[3];
            states[0] = base.SaveControlState();
            states[1] = this.wikiName;
            states[2] = this.wikiPage;
            return states;
        }

        protected override void LoadControlState(object savedState)
        {
            // Reads the same three slots; the string casts accept null, so an unset name or page
            // comes back as null.
            object[] states = (object[])savedState;
            base.LoadControlState(states[0]);
            this.wikiName = (string)states[1];
            this.wikiPage = (string)states[2];
        }

        protected override void InitializeControls(System.Web.UI.Control controlContainer)
        {
            base.InitializeControls(controlContainer);

            // Wired once the template's radio buttons exist; without these handlers, switching
            // options would neither clear wikiPage nor raise Changed.
            this.SelectWiki.CheckedChanged += new EventHandler(this.SelectWiki_CheckedChanged);
            this.SelectWikiItem.CheckedChanged += new EventHandler(this.SelectWikiItem_CheckedChanged);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Attaching in OnLoad is still early enough for this postback, because ASP.NET raises
            // change events after Load.
            WikiSelector selector = this.WikiSelector;
            selector.WikiList.TextChanged += new EventHandler(this.WikiList_TextChanged);
            selector.PagesList.TextChanged += new EventHandler(this.PagesList_TextChanged);

        }
        
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Pushes the stored strings into the template on every render, so the child controls
            // show the values the handlers just changed.
            this.SelectWiki.Text = SelectWikiText;
            this.SelectWikiItem.Text = SelectWikiItemText;
            this.WikiSelector.WikiList.Text = this.wikiName;
            this.WikiSelector.PagesList.Text = this.wikiPage;
            this.WikiSelector.PageName.Text = this.wikiPage;

            // Recomputed from wikiPage, replacing whatever the radio handlers stored. With
            // wikiPage empty the flag ends up false, SelectWiki is checked, the page list is
            // hidden and ShowWikiPageInput runs.
            this.WikiPageSelected = !String.IsNullOrEmpty(this.wikiPage);
            if (!this.WikiPageSelected)
                this.SelectWiki.Checked = true;
            else
                this.SelectWikiItem.Checked = true;


            // "block" shows the pages list container and "none" hides it, following the same flag.
            string showContentList;
            // show or hide the content container
            if (this.WikiPageSelected)
                showContentList = "block";
            else
                showContentList = "none";
            this.WikiSelector.PagesListContainer.Style[HtmlTextWriterStyle.Display] = showContentList;

            // Runs in the same empty-page case that hid the container above.
            if (String.IsNullOrEmpty(this.wikiPage))
                this.WikiSelector.ShowWikiPageInput();

            // With no wiki name set, the optionList element is hidden entirely.
            if (String.IsNullOrEmpty(this.wikiName))
                OptionList.Style[HtmlTextWriterStyle.Display] = "none";


        }

        /// <summary>
        /// Leaving this empty emits only the child markup, so attributes and styles set on this
        /// control's own tag are not written.
        /// </summary>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            // do not render the base opening tag
        }

        public override void RenderEndTag(HtmlTextWriter writer)
        {
            // do not render the base closing tag
        }

        #endregion

        #region Event handlers

        protected void SelectWiki_CheckedChanged(object sender, EventArgs e)
        {
            this.WikiPageSelected = false;
            // Clearing wikiPage makes OnPreRender derive false and restore the wiki-only layout.
            this.wikiPage = null;
            this.OnChanged(EventArgs.Empty);
        }

        protected void SelectWikiItem_CheckedChanged(object sender, EventArgs e)
        {
            // wikiPage is left unchanged; only the pages combo box handler sets it.
            this.WikiPageSelected = true;
            
            this.OnChanged(EventArgs.Empty);
        }

        private void PagesList_TextChanged(object sender, EventArgs e)
        {
            // The sender is cast directly, so this handler and the one below expect a RadComboBox;
            // any other sender type throws InvalidCastException.
            RadComboBox list = (RadComboBox)sender;
            this.wikiPage = list.Text;
            this.OnChanged(EventArgs.Empty);
        }

        private void WikiList_TextChanged(object sender, EventArgs e)
        {
            RadComboBox list = (RadComboBox)sender;
            // Only wikiName changes; a wikiPage chosen earlier is not cleared when the wiki
            // changes.
            this.wikiName = list.Text;
            this.OnChanged(EventArgs.Empty);
        }
        
        #endregion

        #region Protected

        /// <summary>
        /// Raises the Changed event.
        /// </summary>
        /// <param name="e">A System.EventArgs that contains the event data.</param>
        protected void OnChanged(EventArgs e)
        {
            // The delegate is copied to a local before the null check, so the one invoked is the
            // one that was checked.
            EventHandler handler = (EventHandler)base.Events[ChangedKey];
            if (handler != null)
            {
                handler(this, e);
            }
        }


        #endregion

        #region Controls

        /// <summary>
        /// Each control below is fetched with true, and the code uses it without a null check.
        /// </summary>
        protected virtual WikiSelector WikiSelector
        {
            get
            {
                return Container.GetControl<WikiSelector>("wikiSelector", true);
            }
        }

        protected virtual RadioButton SelectWiki
        {
            get
            {
                return Container.GetControl<RadioButton>("selectWiki", true);
            }
        }

        protected virtual RadioButton SelectWikiItem
        {
            get
            {
                return Container.GetControl<RadioButton>("selectWikiItem", true);
            }
        }

        protected virtual HtmlGenericControl OptionList
        {
            get
            {
                return Container.GetControl<HtmlGenericControl>("optionList", true);
            }
        }

        #endregion
    }
}
