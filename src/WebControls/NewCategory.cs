namespace Telerik.Wiki.WebControls
{
    #region Using directives

    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Telerik.Cms.Web.UI;
    using Telerik.Wiki.Resources;
    using Telerik.Wiki.Security;
    using Telerik.Cms.Engine;
    using Telerik.Web.UI;
	
    #endregion


	/// <summary>
	/// Control that lets the user add a new category, optionally under a parent category.
	/// </summary>
	public class NewCategory : SimpleControl
	{

        #region Template

        /// <summary>
        /// The layout template name
        /// </summary>
        private const string layoutTemplateName = "Telerik.Wiki.Resources.ControlTemplates.Frontend.NewCategory.ascx";

        /// <summary>
        /// Gets or sets the path to an .ascx file that is 
        /// used as a layout template for this control.
        /// </summary>
        [WebSysTemplate(
             layoutTemplateName,
             "NewCategory_Template_Desc",
             "/Wiki/",
             true, "2009-07-31")]
        public override string LayoutTemplatePath
        {
            get { return base.LayoutTemplatePath; }
            set { base.LayoutTemplatePath = value; }
        }

        /// <summary>
        /// Gets the name of the ascx layout template.
        /// </summary>
        /// <value></value>
        public override string LayoutTemplateName
        {
            get
            {
                return layoutTemplateName;
            }
        }

        #endregion // Template

        #region Construction

        /// <summary>
        /// An instance field, unlike the usual static key, so each NewCategory keys its handler
        /// with its own object.
        /// </summary>
        protected readonly object CategoryAddedKey = new object();

        public event EventHandler CategoryAdded
        {
            add { base.Events.AddHandler(CategoryAddedKey, value); }
            remove { base.Events.RemoveHandler(CategoryAddedKey, value); }
        }

        #endregion

        #region Properties

        protected WikiManager wikiManager;
        protected string message;
        protected MessageMode messageMode;

        protected WikiManager WikiManager
        {
            get
            {
                if (this.wikiManager == null)
                {
                    // Created once per control from ProviderName; changing ProviderName later does
                    // not change the manager in use.
                    this.wikiManager = new WikiManager(this.ProviderName);
                }
                return this.wikiManager;
            }
        }

        /// <summary>
        /// Gets or sets the name of the content provider.
        /// </summary>
        /// <value>The name of the content provider.</value>
        public string ProviderName
        {
            get
            {
                object savedValue = this.ViewState["ProviderName"];
                if (savedValue != null)
                    return (String)savedValue;
                else
                    return WikiManager.DefaultContentProvider;
            }
            set
            {
                this.ViewState["ProviderName"] = value;
            }
        }

        #endregion

        #region Overrides

        protected override void InitializeControls(System.Web.UI.Control viewContainer)
        {
            base.InitializeControls(viewContainer);

            // attach the event for new category insert
            AddCategory.CommandName = "AddCategoryNode";
            AddCategory.Command += this.Button_Command;

            // fill the drop-down menu with existing categories
            // Rebuilt on every init, including postbacks, from the current categories with nothing
            // selected.
            this.BindCategoriesList(this.ParentCategoriesList, null, null);

            // The form panel starts hidden on first load; on postback the client-side value
            // decides.
            if (Page != null && !Page.IsPostBack)
                PanelShown.Value = Boolean.FalseString;

        }

        /// <summary>
        /// Handles the PreRender event of the Wiki control.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> 
        /// instance containing the event data.</param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            
            bool viewNewPanel = false;

            // Any message, success or error, forces the form panel open so the user sees it.
            if (!String.IsNullOrEmpty(message))
            {
                this.Message1.Message = message;
                this.Message1.Mode = messageMode;
                viewNewPanel = true;
            }
            else
            {
                // When parsing fails viewNewPanel stays false and the panel is hidden.
                Boolean.TryParse(this.PanelShown.Value, out viewNewPanel);
            }

            if (viewNewPanel)
            {
                this.ShowNewCategoryPanel.Style[HtmlTextWriterStyle.Display] = "none";
                this.NewCategoryPanel.Style[HtmlTextWriterStyle.Display] = null;
            }
            else
            {
                this.ShowNewCategoryPanel.Style[HtmlTextWriterStyle.Display] = null;
                this.NewCategoryPanel.Style[HtmlTextWriterStyle.Display] = "none";
            }

            // Writes the decision back so the next postback keeps the same panel state.
            PanelShown.Value = viewNewPanel.ToString();
        }

        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            // do not render the base opening tag
        }

        public override void RenderEndTag(HtmlTextWriter writer)
        {
            // do not render the base closing tag
        }
        #endregion

        /// <summary>
        /// Handles the Command event of the Button control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Web.UI.WebControls.CommandEventArgs"/> instance containing the event data.</param>
        protected virtual void Button_Command(object sender, CommandEventArgs e)
        {
            switch (e.CommandName)
            {
                case "AddCategoryNode":
                    this.AddNewCategory();
                    break;
            }
        }

        /// <summary>
        /// Creates a new category node.
        /// </summary>
        protected virtual void AddNewCategory()
        {
            // do not save duplicate names
            if (WikiManager.Content.GetCategory(this.CategoryName.Text) == null)
            {
                ICategory newCategory = WikiManager.Content.CreateCategory();
                newCategory.CategoryName = this.CategoryName.Text;

                if (!String.IsNullOrEmpty(this.ParentCategoriesList.SelectedValue))
                {
                    // The empty value belongs to the "None" item, so a category with no parent
                    // keeps the default parent id.
                    newCategory.ParentCategoryID = new Guid(this.ParentCategoriesList.SelectedValue);
                }

                WikiManager.Content.SaveCategory(newCategory);

                // bind a fresh state of the category tree
                this.ChildControlsCreated = false;

                message = Messages.SuccessfullCategorySave_Message;
                messageMode = MessageMode.Success;

                // if the new category is assigned to a Wiki, now must mark it as added
                // and perform the needed ui changes
                this.OnCategoryAdded(EventArgs.Empty);
            }
            else
            {
                // tell the user what she/he did wrong
                message = Messages.CategoryExists;
                messageMode = MessageMode.Error;
                this.ChildControlsCreated = false;
            }
        }

        /// <summary>
        /// The combo-box lists "None" first, then categories in tree order with each child straight
        /// after its parent.
        /// </summary>
        protected virtual void BindCategoriesList(RadComboBox comboBox, Guid? selectedCategoryId, Guid? disabledCategoryId)
        {
            comboBox.MarkFirstMatch = true;
            comboBox.AllowCustomText = false;

            IList allCategories = WikiManager.Content.GetCategories();

            // create a empty category item
            RadComboBoxItem noneItemNode = new RadComboBoxItem();
            // Null does not equal Guid.Empty, so "None" is pre-selected only when Guid.Empty is
            // passed in.
            if (selectedCategoryId == Guid.Empty)
                noneItemNode.Selected = true;

            noneItemNode.Text = Messages.None;
            noneItemNode.Value = String.Empty;
            comboBox.Items.Add(noneItemNode);

            // recursive function that constructs the category tree
            this.AddCategoryNode(comboBox, Guid.Empty, selectedCategoryId, disabledCategoryId, allCategories);
        }

        /// <summary>
        /// Recursive method used to build the categories tree of their parents-children references.
        /// </summary>
        /// <param name="comboBox">The combo box.</param>
        /// <param name="parentId">The parent id.</param>
        /// <param name="selectedCategoryId">The selected category id.</param>
        /// <param name="disabledCategoryId">The disabled category id.</param>
        /// <param name="categories">The categories.</param>
        protected virtual void AddCategoryNode(RadComboBox comboBox, Guid parentId, Guid? selectedCategoryId, Guid? disabledCategoryId, IList categories)
        {
            foreach (ICategory childNode in categories)
            {
                // FindItemByValue skips categories that are already listed, which stops a node
                // being added twice.
                if (comboBox.FindItemByValue(childNode.ID.ToString()) == null && childNode.ParentCategoryID == parentId)
                {
                    RadComboBoxItem categoryItemNode = new RadComboBoxItem(childNode.CategoryName, childNode.ID.ToString());

                    if (childNode.ID == selectedCategoryId)
                        categoryItemNode.Selected = true;

                    if (childNode.ID == disabledCategoryId)
                        categoryItemNode.Enabled = false;

                    // calculate the level
                    int level = this.CalculateLevel(childNode, categories);
                    // give the text a little class
                    if (level > 0)
                        categoryItemNode.Style.Add("padding-left", (10 * level) + "px");

                    comboBox.Items.Add(categoryItemNode);

                    this.AddCategoryNode(comboBox, childNode.ID, selectedCategoryId, disabledCategoryId, categories);
                }
            }
        }

        /// <summary>
        /// Calculates the level of a category by recursively looking for its relatives.
        /// </summary>
        /// <param name="category">The child node.</param>
        /// <param name="categories">The categories.</param>
        /// <returns></returns>
        protected virtual int CalculateLevel(ICategory category, IList categories)
        {
            int level = 0;
            // Climbs parent links to the root. If a parent ID matches no category the loop never
            // ends, so every non-empty parent must be present in the list.
            while (category.ParentCategoryID != Guid.Empty)
            {
                level++;
                foreach (ICategory parentCategory in categories)
                {
                    if (category.ParentCategoryID == parentCategory.ID)
                    {
                        category = parentCategory;
                        break;
                    }
                }
            }
            return level;
        }

        protected void OnCategoryAdded(EventArgs e)
        {
            EventHandler handler = (EventHandler)base.Events[CategoryAddedKey];
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #region Controls

        protected virtual IButtonControl AddCategory
        {
            get
            {
                return this.Container.GetControl<IButtonControl>("addCategory", true);
            }
        }

        protected virtual ITextControl CategoryName
        {
            get
            {
                return this.Container.GetControl<ITextControl>("categoryName", true);
            }
        }

        protected virtual RadComboBox ParentCategoriesList
        {
            get
            {
                return this.Container.GetControl<RadComboBox>("parentCategoriesList", true);
            }
        }

        protected virtual MessageControl Message1
        {
            get
            {
                return this.Container.GetControl<MessageControl>("message1", true);
            }
        }

        protected virtual HiddenField PanelShown
        {
            get
            {
                return this.Container.GetControl<HiddenField>("panelShown", true);

            }
        }

        protected virtual WebControl ShowNewCategoryPanel
        {
            get
            {
                return this.Container.GetControl<WebControl>("showNewCategoryPanel", true);
            }
        }

        protected virtual WebControl NewCategoryPanel
        {
            get
            {
                return this.Container.GetControl<WebControl>("newCategoryPanel", true);
            }
        }

        #endregion
    }
}
