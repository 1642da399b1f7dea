namespace Telerik.Wiki.WebControls.Admin
{
	#region Using directives
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Telerik.Cms.Web.UI;
    using Telerik.Cms.Engine;
    using Telerik.Wiki;
    using Telerik.Cms.Engine.WebControls.Admin;
	#endregion


    /// <summary>
    /// Tag list for the wiki control panel that inherits everything from TagsView and only
    /// supplies its own template.
    /// </summary>
    public class WikiTagsView : TagsView<WikiControlPanel>
    {
        /// <summary>
        /// The layout template name
        /// </summary>
        private const string wikiTagsViewTemplateName = "Telerik.Wiki.Resources.ControlTemplates.Backend.WikiTagsView.ascx";

        /// <summary>
        /// Left empty on purpose: choosing a tag here neither redirects nor opens content.
        /// </summary>
        protected override void RedirectOnOpenContent(string filterExpr)
        {
            
        }

        protected override void OpenContent(Guid tagId)
        {
            
        }

        protected override string LayoutTemplateName
        {
            get { return wikiTagsViewTemplateName; }
        }

        /// <summary>
        /// Gets or sets the path to an .ascx file that is 
        /// used as a layout template for this control.
        /// </summary>
        [WebSysTemplate(
             wikiTagsViewTemplateName,
             "WikiTagsView_Template_Desc",
             "/Wiki/",
             false, "2009-07-31")]
        public override string LayoutTemplatePath
        {
            get { return base.LayoutTemplatePath; }
            set { base.LayoutTemplatePath = value; }
        }
    }
}
