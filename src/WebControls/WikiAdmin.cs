/*
 * Front-end control that lets a visitor create a new wiki or add a page to the current wiki, using
 * controls looked up by ID in its layout template. InitializeControls wires up the validator and
 * the two buttons. The create-wiki command validates the name, creates the wiki with a home page
 * and redirects, while the create-page command only raises a flag that OnPreRender acts on after
 * checking Create rights on the wiki. OnPreRender also sets which containers are visible from wiki
 * and global Create permissions and AllowCreateWiki. The target wiki comes from WikiName or, when
 * that is empty, from the request context, the viewed page's metadata or the query string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Telerik.Cms.Engine;
using Telerik.Cms.Web.UI;
using Telerik.Cms.Web;
using Telerik.Security.Permissions;
using Telerik.Wiki.Security;
using Telerik.Wiki;
using Telerik.Wiki.Resources;

namespace Telerik.Wiki.WebControls
{
    ///<summary>
    /// <para class="description">Used to create Wiki content and page</para>
    ///</summary>
    public class WikiAdmin : SimpleControl /* Be ensured that this control is general purpose and can be used outside CmsControlPanel */
    {
        ///<summary/>
        protected override System.Web.UI.HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        ///<summary/>
        [Browsable(false)]
        public override Type AssemblyInfo
        {
            get { return base.AssemblyInfo; }
            set { base.AssemblyInfo = value; }
        }

        ///<summary/>
        [Browsable(false)]
        public override Type LocalizationAssemblyInfo
        {
            get { return base.LocalizationAssemblyInfo; }
            set { base.LocalizationAssemblyInfo = value; }
        }

        ///<summary/>
        [Category("Data")]
        public string ProviderName
        {
            get
            {
                // A stored value wins; otherwise the default content provider reported by
                // WikiManager is used.
                object o = ViewState["ProviderName"];
                if (o != null)
                    return (string)o;
                return WikiManager.DefaultContentProvider;
            }
            set
            {
                ViewState["ProviderName"] = value;
            }
        }

        ///<summary/>
        [Category("Wiki")]
        public string WikiName
        {
            get
            {
                // Null when unset, which makes GetWikiName resolve the wiki from the request
                // context instead.
                object o = ViewState["WikiName"];
                if (o != null)
                    return (string)o;
                return null;
            }
            set
            {
                ViewState["WikiName"] = value;
            }
        }

         ///<summary/>
        [Category("Wiki")]
        public bool AllowCreateWiki
        {
            get
            {
                // Defaults to false, which keeps the create-wiki button and form hidden in
                // OnPreRender even for users allowed to create wikis.
                object o = ViewState["AllowCreateWiki"];
                if (o != null)
                    return (bool)o;
                return false;
            }
            set
            {
                ViewState["AllowCreateWiki"] = value;
            }
        }

        ///<summary/>
        [WebSysDescription("WikiAdmin_ContentItemKey_Desc"), DefaultValue(null), Category("QueryString Keys")]
        public virtual string ContentItemKey
        {
            get
            {
                object o = ViewState["ContentItemKey"];
                // Query-string key under which GetWikiNameFromContext looks for the page id;
                // defaults to "CntItem".
                return (o == null) ? "CntItem" : (string)o;
            }
            set
            {
                ViewState["ContentItemKey"] = value;
            }
        }

        ///<summary/>
        [Category("Wiki")]
        [WebEditor("Telerik.Cms.Web.UI.UrlEditorWrapper, Telerik.Cms")]
        public virtual string SingleItemUrl
        {
            get
            {
                object o = ViewState["SingleItemUrl"];
                if (o != null)
                    return (string)o;
                // Empty when unset; GetWikiPath receives it as the base URL for the redirect after
                // creation.
                return string.Empty;
            }
            set
            {
                ViewState["SingleItemUrl"] = value;
                // Resetting this flag makes the child controls be built again with the new URL.
                this.ChildControlsCreated = false;
            }
        }

        ///<summary/>
        [Browsable(false)]
        public override string LayoutTemplateName
        {
            get { return layoutTemplateName; }
        }

        /// <summary>
        /// Embedded resource name of the default front-end template.
        /// </summary>
        private const string layoutTemplateName = "Telerik.Wiki.Resources.ControlTemplates.Frontend.WikiAdmin.ascx";
        ///<summary/>
        [Browsable(false), WebSysTemplate(layoutTemplateName, "WikiAdmin_Template_Desc", "/Wiki/", true, "2009-07-31")]
        public override string LayoutTemplatePath
        {
            get { return base.LayoutTemplatePath; }
            set { base.LayoutTemplatePath = value; }
        }

        private WikiManager wikiManager;
        ///<summary/>
        protected WikiManager WikiManager
        {
            get
            {
                // Created on first use with the ProviderName current at that moment and reused
                // after that; the setter lets another instance be supplied.
                if (wikiManager == null)
                    wikiManager = new WikiManager(ProviderName);
                return wikiManager;
            }
            set
            {
                wikiManager = value;
            }
        }

        ///<summary/>
        protected override void InitializeControls(Control controlContainer)
        {
            base.InitializeControls(controlContainer);

            // In design mode the validators are hidden; "validator1" and "validator2" are optional
            // in the template and are hidden only when present.
            if (DesignMode)
            {
                WikiNameValidator.Visible = false;
                Control canAddWikiValidator = Container.GetControl<Control>("validator1", true);
                if (canAddWikiValidator != null)
                    canAddWikiValidator.Visible = false;
                Control addPageValidator = Container.GetControl<Control>("validator2", true);
                if (addPageValidator != null)
                    addPageValidator.Visible = false;
            }

            //wire events
            WikiNameValidator.ServerValidate += WikiNameValidator_ServerValidate;
            // The handlers are attached each time the controls are initialized so that postback
            // commands and validation reach this control.
            CreateWikiButton.Command += CreateWikiButton_Command;
            CreatePageButton.Command += CreatePageButton_Command;

            ((Control)PageErrorMessage).Visible = false;

            // The CSS link resolves its resource from the same assembly as this control.
            CssFileLink1.AssemblyInfo = AssemblyInfo;
        }

        ///<summary/>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Page creation is allowed only when a wiki name resolves, a wiki with that name
            // exists and the user has Create rights on it; for example, an unresolved name or an
            // unknown wiki hides both page-creation containers.
            bool canAddPage = true;
            string wikiName = GetWikiName();
            if (!string.IsNullOrEmpty(wikiName))
            {
                IWiki wiki = WikiManager.GetWiki(wikiName);
                if (wiki != null)
                {
                    WikiItemPermission wikiPermission = WikiManager.GetPermission(wiki);
                    canAddPage = wikiPermission.CheckDemand(CrudRights.Create);
                    // The page is created here, after the Create check, not in the button handler,
                    // which only set wikiPageCreating; on success CreateWikiPage redirects.
                    if (canAddPage && wikiPageCreating)
                        CreateWikiPage();
                }
                else
                {
                    canAddPage = false;
                }
            }
            else
            {
                canAddPage = false;
            }

            // The page form and its button both follow the same permission result.
            CreatePageContainer.Visible = CreatePageButtonContainer.Visible = canAddPage;

            // Wiki creation needs the global Create permission and AllowCreateWiki.
            WikiGlobalPermission wikiGlobalPermission = this.WikiManager.GetPermission(CrudRights.Create);
            if (wikiGlobalPermission.CheckDemand())
            {
                CreateWikiButtonContainer.Visible = this.AllowCreateWiki;
                CreateWikiContainer.Visible = this.AllowCreateWiki;
                // With neither page nor wiki creation visible, the initial container has nothing
                // to show and is hidden.
                if (!CreatePageButtonContainer.Visible && !CreateWikiContainer.Visible)
                    InitialContainer.Visible = false;
            }
            else
            {
                // Without global Create rights, the initial and wiki-creation containers are
                // hidden whatever AllowCreateWiki says.
                InitialContainer.Visible = CreateWikiContainer.Visible = CreateWikiButtonContainer.Visible = false;
            }

            // Client scripts are left out in design mode and when the CMS page renders in preview
            // mode.
            if (DesignMode || (Page != null && Page is CmsPageBase && ((CmsPageBase)Page).PageMode == CmsPageMode.Preview))
                ScriptContainer.Visible = false;
            else
                ScriptContainer.Visible = true;
        }

        ///<summary/>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
        }

        ///<summary/>
        public override void RenderEndTag(HtmlTextWriter writer)
        {
        }

        #region - Event Handlers -

        ///<summary/>
        protected virtual void WikiNameValidator_ServerValidate(object source, ServerValidateEventArgs args)
        {
            // The name is valid only when no wiki with the trimmed name exists; for example, "Docs
            // " fails when a wiki "Docs" already exists.
            IWiki wiki = WikiManager.GetWiki(args.Value.Trim());
            args.IsValid = (wiki == null);

            // Hiding the initial container and clearing the wiki form's display style keeps the
            // form open after the postback, so the validation message stays visible.
            InitialContainer.Style[HtmlTextWriterStyle.Display] = "none";
            CreateWikiContainer.Style[HtmlTextWriterStyle.Display] = null;
        }

        ///<summary/>
        protected void CreateWikiButton_Command(object sender, CommandEventArgs e)
        {
            // Validation runs for the "WikiName" group before IsValid is read, and Create rights
            // are checked again on the server before anything is saved.
            Page.Validate("WikiName");
            if (WikiManager.GetPermission(CrudRights.Create).CheckDemand() && Page.IsValid)
            {
                string wikiName = WikiNameTxt.Text.Trim();
                // With a home page requested, CreateWiki returns the wiki name, which is also the
                // home page's name, so the redirect targets that page.
                string wikiPage = CreateWiki(wikiName, true);
                string redirectUrl = WikiManager.GetWikiPath(this.SingleItemUrl, wikiName, wikiPage);
                redirectUrl = UrlHelper.ResolveUrl(redirectUrl);
                // Response.Redirect with a single argument ends the current response.
                Context.Response.Redirect(redirectUrl);
            }
        }

        ///<summary/>
        protected bool wikiPageCreating;
        ///<summary/>
        protected void CreatePageButton_Command(object sender, CommandEventArgs e)
        {
            // Only records the request; OnPreRender does the creation once permissions have been
            // checked.
            wikiPageCreating = true;
        }
        ///<summary/>
        protected void CreateWikiPage()
        {
            bool errorOccurred = false;
            string wikiName = GetWikiName();

            if (!string.IsNullOrEmpty(wikiName))
            {
                string wikiPage = WikiPage.Text.Trim();
                // A page name already used in this wiki shows the error message instead of
                // creating a duplicate.
                if (!WikiPageExists(wikiPage, wikiName))
                {
                    //Create wiki if not exists already
                    if (!WikiExists(wikiName))
                    {
                        // A missing wiki is created without a home page, so only the requested
                        // page is added.
                        CreateWiki(wikiName, false);
                    }

                    CreateWikiPage(wikiName, wikiPage, false);
                    string redirectUrl = WikiManager.GetWikiPath(this.SingleItemUrl, wikiName, wikiPage);
                    redirectUrl = UrlHelper.ResolveUrl(redirectUrl);
                    Context.Response.Redirect(redirectUrl);
                }
                else
                {
                    PageErrorMessage.Text = Messages.WikiPageAlreadyExists;
                    ((Control)PageErrorMessage).Visible = true;
                    errorOccurred = true;
                }
            }
            else
            {
                // Reached when neither WikiName nor the request context yields a wiki name.
                PageErrorMessage.Text = Messages.ErrorRetrievingWikiName;
                ((Control)PageErrorMessage).Visible = true;
                errorOccurred = true;
            }

            if (errorOccurred)
            {
                // On error the page-creation form is kept open so the message is visible.
                InitialContainer.Style[HtmlTextWriterStyle.Display] = "none";
                CreatePageContainer.Style[HtmlTextWriterStyle.Display] = null;
            }
        }

        ///<summary/>
        protected bool WikiExists(string wikiName)
        {
            IWiki wiki = WikiManager.GetWiki(wikiName);
            return wiki != null;
        }

        ///<summary/>
        protected string CreateWiki(string wikiName, bool createHomePage)
        {
            // The wiki is saved before any page is created for it.
            IWiki newWiki = WikiManager.CreateWiki(wikiName);
            WikiManager.SaveWiki(newWiki);
            if (createHomePage)
            {
                //create home page with the wiki name as page name
                CreateWikiPage(wikiName, wikiName, true);
                return wikiName;
            }
            // Null when no home page was created.
            return null;
        }
        ///<summary/>
        protected void CreateWikiPage(string wikiName, string wikiPage, bool homePage)
        {
            // Each page records its own name and its wiki in the "Name" and "Wiki" metadata, which
            // WikiPageExists searches and GetWikiNameFromContext reads.
            IContent content = WikiManager.CreateWikiItem(wikiName);
            content.SetMetaData("Name", wikiPage);
            content.SetMetaData("Wiki", wikiName);

            // Home pages and other pages use different resource templates, each formatted with the
            // wiki name as argument {0}.
            if (homePage)
                content.Content = string.Format(Messages.WikiHomePageDefaultContent, wikiName);
            else
                content.Content = string.Format(Messages.WikiNewPageDefaultContent, wikiName);

            WikiManager.Content.SaveContent(content);
        }

        ///<summary/>
        protected string GetWikiName()
        {
            // An explicitly set WikiName takes precedence over anything found in the request.
            string wikiName = this.WikiName;
            if (string.IsNullOrEmpty(wikiName))
                wikiName = GetWikiNameFromContext();
            return wikiName;
        }

        ///<summary/>
        protected bool WikiPageExists(string wikiPage, string wikiName)
        {
            // An empty wiki or page name reports false without querying, so callers treat it as
            // not existing.
            if (string.IsNullOrEmpty(wikiName) || string.IsNullOrEmpty(wikiPage))
                return false;

            List<IMetaSearchInfo> searchInfo = new List<IMetaSearchInfo>();
            searchInfo.Add(new MetaSearchInfo(MetaValueTypes.ShortText, "Name", wikiPage, SearchCondition.Equals));
            // The search matches pages with this name in the given wiki.
            searchInfo.Add(new MetaSearchInfo(MetaValueTypes.ShortText, "Wiki", wikiName, SearchCondition.Equals));

            // A null result and an empty list both mean there is no match.
            IList contentList = WikiManager.Content.GetContent(searchInfo.ToArray());
            return (contentList != null && contentList.Count > 0);
        }

        ///<summary/>
        protected virtual string GetWikiNameFromContext()
        {
            // get wiki name from context
            if (Context.Items.Contains("WikiName"))
                return Context.Items["WikiName"] as string;

            // The lookup order is: a wiki name in Context.Items, then the viewed page's id from
            // URL-rewrite data stored under the provider's content item key, or else from the
            // query string under ContentItemKey, then the "wikiname" query parameter; a malformed
            // id in the query string makes new Guid throw a FormatException.
            Guid wikiPageId = Guid.Empty;
            if (Context.Items.Contains(this.WikiManager.Content.Provider.ContentItemKey))
            {
                Telerik.Web.IUrlRewriteData rewriteData = (Telerik.Web.IUrlRewriteData)Context.Items[this.WikiManager.Content.Provider.ContentItemKey];
                // The rewrite data must carry the page id as a Guid; otherwise the cast throws.
                wikiPageId = (Guid)rewriteData.Data;
            }
            else if (!string.IsNullOrEmpty(Context.Request[ContentItemKey]))
                wikiPageId = new Guid(Context.Request[ContentItemKey]);

            // When the page id resolves to content, its "Wiki" metadata names the wiki; a missing
            // page falls through to the query-string check.
            if (wikiPageId != Guid.Empty) {
                IContent content = WikiManager.Content.GetContent(wikiPageId);
                if (content != null)
                    return content.GetMetaData("Wiki") as string;
            }

            if ((!string.IsNullOrEmpty(Context.Request.QueryString["wikiname"])))
                return Context.Request.QueryString["wikiname"];

            return null;
        }
        #endregion

        #region Protected Members

        /// <summary>
        /// Gets the wiki name editor <see cref="IEditableTextControl"/>
        /// </summary>
        protected virtual IEditableTextControl WikiNameTxt
        {
            // Each of these accessors looks up the control by ID in the instantiated template on
            // every call, so a custom template must use the same IDs.
            get { return Container.GetControl<IEditableTextControl>("wikiName", true); }
        }

        /// <summary>
        /// Gets the wiki page editor <see cref="IEditableTextControl"/>
        /// </summary>
        protected virtual IEditableTextControl WikiPage
        {
            get { return Container.GetControl<IEditableTextControl>("wikiPage", true); }
        }

        /// <summary>
        /// Gets the <see cref="CustomValidator"/> for the wiki name.
        /// </summary>
        protected virtual CustomValidator WikiNameValidator
        {
            get { return Container.GetControl<CustomValidator>("nameValidator1", true); }
        }

        /// <summary>
        /// Gets the <see cref="ITextControl" /> which displays error messages for page creation.
        /// </summary>
        protected virtual ITextControl PageErrorMessage
        {
            get { return Container.GetControl<ITextControl>("pageErrorMessage", true); }
        }

        /// <summary>
        /// Gets the button which creates the wiki.
        /// </summary>
        protected virtual IButtonControl CreateWikiButton
        {
            get { return Container.GetControl<IButtonControl>("createWiki", true); }
        }

        /// <summary>
        /// Gets the button which creates a page of the wiki.
        /// </summary>
        protected virtual IButtonControl CreatePageButton
        {
            get { return Container.GetControl<IButtonControl>("createPage", true); }
        }

        /// <summary>
        /// Gets the container containing the wiki creation and page creation containers.
        /// </summary>
        protected virtual Panel InitialContainer
        {
            get { return Container.GetControl<Panel>("initialContainer", true); }
        }

        /// <summary>
        /// Gets the container for creating a wiki.
        /// </summary>
        protected virtual Panel CreateWikiContainer
        {
            get { return Container.GetControl<Panel>("createWikiContainer", true); }
        }

        /// <summary>
        /// Gets the container for creating a wiki page.
        /// </summary>
        protected virtual Panel CreatePageContainer
        {
            get { return Container.GetControl<Panel>("createPageContainer", true); }
        }

        /// <summary>
        /// Gets the container of the create wiki page button.
        /// </summary>
        protected virtual Control CreatePageButtonContainer
        {
            get { return Container.GetControl<Control>("createPageButtonContainer", true); }
        }

        /// <summary>
        /// Gets the container with the client side scripts.
        /// </summary>
        protected virtual Control ScriptContainer
        {
            get { return Container.GetControl<Control>("scriptContainer", true); }
        }

        /// <summary>
        /// Gets the <see cref="CssFileLink"/> which adds the CSS file for the validation messages.
        /// </summary>
        protected virtual CssFileLink CssFileLink1
        {
            get { return Container.GetControl<CssFileLink>("CssFileLink1", true); }
        }

        /// <summary>
        /// Gets the container of the create wiki button.
        /// </summary>
        protected virtual Control CreateWikiButtonContainer
        {
            get { return Container.GetControl<Control>("createWikiButtonContainer", true); }
        }

        #endregion
    }
}
