namespace Telerik.Wiki.WebControls.Design
{
	#region Using directives
    using System;
    using System.ComponentModel;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Telerik.Cms.Web.UI;
    using Telerik.Wiki.WebControls;
    using Telerik.Cms.Engine.WebControls.Design;
	#endregion


    /// <summary>
    /// Designer controling the WikiView control.
    /// </summary>
    public class WikiViewDesigner : ContentViewDesignerBase
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the name of the ascx file.
        /// </summary>
        /// <value></value>
        private const string designerTemplateName = "Telerik.Wiki.Resources.ControlTemplates.Backend.WikiViewDesigner.ascx";

        /// <summary>
        /// Gets or sets the name of the ascx file.
        /// </summary>
        /// <value></value>
        public override string DesignerTemplateName
        {
            get
            {
                return designerTemplateName;
            }
        }

        /// <summary>
        /// Gets or sets the path to an .ascx file that is 
        /// used as a layout template for this control.
        /// </summary>
        [WebSysTemplate(
             WikiViewDesigner.designerTemplateName,
             "WikiViewDesigner_Template_Desc",
             "/Wiki/",
             false, "2009-07-31")]
        public override string DesignerTemplatePath
        {
            get { return base.DesignerTemplatePath; }
            set { base.DesignerTemplatePath = value; }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Designer for WikiView; it copies the selector's choice into the WikiView being edited.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            //We want to show a special control if there are no wikis. We created a hack so that
            //we can easily show a message that if the user wants, she/he can open the admin interface to case
            //wikis. Search the child controls recursive for the this control and set an OnClientClientclick:
            LinkButton button = FindControlRecursive(this, "lnkCreateAWiki") as LinkButton;
            // The link may be absent when wikis exist, so a missing button is expected.
            if (button != null)
            {
                // Navigates the top frame because the designer runs inside a frame; returning
                // false cancels the postback.
                button.OnClientClick = String.Format("top.location = '{0}'; return false;", ResolveClientUrl(String.Format("~/Sitefinity/Admin/Modules.aspx?module={0}", Telerik.Wiki.Resources.Messages.Module_Name)));
            }

            SetWikiSelector();
        }

        /// <summary>
        /// Finds a System.Web.UI.Control in the control hierarchy by using the specified
        /// match criterion.
        /// </summary>
        /// <param name="container">The control that serves as root for starting the recursive search.</param>
        /// <param name="id">The ID of the System.Web.UI.Control being searched for.</param>
        /// <returns>The System.Web.UI.Control with the specified ID, or null if not found.</returns>
        private Control FindControlRecursive(Control container, string id)
        {
            // Depth-first search; the first match in document order wins, and when nothing is
            // found the result is null.
            foreach (Control c in container.Controls)
            {
                if (c.ID == id)
                {
                    return c;
                }

                Control result = FindControlRecursive(c, id);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        } 

        #endregion


        protected void Selector_Changed(object sender, EventArgs e)
        {
            WikiDesignerSelector selector = (WikiDesignerSelector)sender;
            WikiView wikiView = (WikiView)this.Component;
           
            wikiView.WikiName = selector.WikiName;
            
            // Page is stored only when the page option is on; otherwise it is cleared so the view
            // shows the whole wiki.
            if (selector.WikiPageSelected)
                wikiView.WikiPage = selector.WikiPage;
            else
                wikiView.WikiPage = null;
        }

        private void SetWikiSelector()
        {
            WikiDesignerSelector wikiSelector = this.ItemContainer.GetControl<WikiDesignerSelector>("wikiDesignerSelector", true);

            WikiView wikiView = (WikiView)this.Component;

            // Initial values are set before Changed is attached, so loading them never writes back
            // to the component.
            wikiSelector.WikiName = wikiView.WikiName;
            wikiSelector.WikiPage = wikiView.WikiPage;
            wikiSelector.Changed += new EventHandler(this.Selector_Changed);
        }
    }
}
