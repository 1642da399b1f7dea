/*
 * A content categories field that renders as a div. It reports ContentCategoriesField as its
 * assembly and localization type, and it has a public Refresh that rebuilds its child controls.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using Telerik.Cms.Engine.WebControls.Admin;


namespace Telerik.Wiki.WebControls
{
    public class NewContentCategoriesField : ContentCategoriesField
    {
        public override Type AssemblyInfo
        {
            get
            {
                // Always the base field type, whatever was assigned, so lookups keyed on this type
                // follow ContentCategoriesField.
                return typeof(ContentCategoriesField);
            }
            set
            {
                base.AssemblyInfo = value;
            }
        }

        public override Type LocalizationAssemblyInfo
        {
            get
            {
                return typeof(ContentCategoriesField);
            }
            set
            {
                base.LocalizationAssemblyInfo = value;
            }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        public void Refresh()
        {
            // Rebuilds the child controls so that the field reflects state that changed after it
            // was first built.
            this.RecreateChildControls();
        }
    }
}
