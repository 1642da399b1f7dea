using System;
using System.ComponentModel;
using Telerik.Cms.Web.UI;
using System.Web.UI;
using Telerik.Cms.Engine.WebControls;
using System.Web.UI.WebControls;
using Telerik.Wiki.Resources;

namespace Telerik.Wiki.WebControls
{
	///<summary>
	/// <para class="description">Used to display and add comments for a single wiki page</para>
	///</summary>
    public class WikiCommentsList : CommentsList /* Be ensured that this control is general purpose and can be used outside CmsControlPanel */
	{
        private const string layoutTemplateName = "Telerik.Wiki.Resources.ControlTemplates.Frontend.WikiCommentsList.ascx";

		///<summary/>
		public override string LayoutTemplateName
		{
			get { return layoutTemplateName; }
		}

		///<summary/>
        [Browsable(false), WebSysTemplate(layoutTemplateName, "WikiCommentsList_Template_Desc", "/Wiki/", true, "2009-07-31")]
		public override string LayoutTemplatePath
		{
			get { return base.LayoutTemplatePath; }
			set { base.LayoutTemplatePath = value; }
		}

		/// <summary>
		/// Returns the assembly <see cref="Type"/> for the components localization.
		/// </summary>
		/// <value></value>
		/// <remarks>Returns the <see cref="Type"/> of the cms. Can be changed</remarks>
        public override Type LocalizationAssemblyInfo
        {
            get
            {
                // Localization resources come from the base comments control's assembly.
                return typeof(CommentsList);
            }
            set
            {
                base.LocalizationAssemblyInfo = value;
            }
        }

		///<summary/>
		protected override void InitializeControls(Control controlContainer)
		{
			base.InitializeControls(controlContainer);

            //persist the author name
            bool isAuth = false;
            // Signed-in users comment under their login name through the second author field.
            // Anonymous users type a name into the editable field.
            if (Context.User.Identity.IsAuthenticated) {
                AuthorText.Text = AuthorText2.Text = Context.User.Identity.Name;
                isAuth = true;
            }
            AuthorText.Visible = !isAuth;
            ((Control)AuthorText2).Visible = isAuth;
            if (isAuth)
                AuthorTextLabel.AssociatedControlID = ((Control)AuthorText2).ID;
            else
                AuthorTextLabel.AssociatedControlID = AuthorText.ID;
		}

        #region - Protected Members -
        /// <summary>
        /// Gets the author name editor 2 <see cref="ITextControl"/>
        /// </summary>
        protected virtual ITextControl AuthorText2
        {
            get { return Container.GetControl<ITextControl>("authorTxt2", true); }
        }

        /// <summary>
        /// Gets the author name editor's label <see cref="Label"/>
        /// </summary>
        protected virtual Label AuthorTextLabel
        {
            get { return Container.GetControl<Label>("authorTxtLbl", true); }
        }
        #endregion
	}
}
