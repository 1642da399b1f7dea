using System;
using Telerik.Cms.Engine.WebControls.Admin;
using Telerik.Cms.Web.UI.Backend;
using Telerik.Cms.Web.UI;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Wiki.Resources;

namespace Telerik.Wiki.WebControls.Admin
{
    ///<summary/>
    public class WikiCategoriesView : CategoriesView<WikiControlPanel> /* Be ensured that this control is general purpose and can be used outside CmsControlPanel */
    {
        private const string layoutTemplateName = "Telerik.Wiki.Resources.ControlTemplates.Backend.WikiCategoriesView.ascx";

        /// <summary>
        /// Returns the assembly <see cref="Type"/> for the components localization.
        /// </summary>
        /// <value></value>
        /// <remarks>Returns the <see cref="Type"/> of the cms. Can be changed</remarks>
        public override Type LocalizationAssemblyInfo
        {
            get
            {
                // Localization resources are read from the generic control panel's assembly.
                return typeof(GenericControlPanel);
            }
            set
            {
                base.LocalizationAssemblyInfo = value;
            }
        }

        /// <summary>
        /// Gets or sets the path to the layout template of the control.
        /// </summary>
        /// <value>The layout template path.</value>
        [WebSysTemplate(layoutTemplateName, "CategoriesView_Template_Desc", "/Wiki/", false, "2009-07-31")]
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

        /// <summary>
        /// Gets the name of the layout template.
        /// </summary>
        /// <value>The name of the layout template.</value>
        protected override string LayoutTemplateName
        {
            get { return layoutTemplateName; }
        }

        /// <summary>
        /// Does not redirect when content is opened.
        /// </summary>
        /// <param name="filterExpr">The filter expression.</param>
        protected override void RedirectOnOpenContent(string filterExpr)
        {
        }
    }
}
