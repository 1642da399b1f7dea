/*
 * Type editor that shows every wiki of a content provider as a radio-button list and gives the
 * chosen wiki's name as its string value. CreateChildControls instantiates the layout template in
 * a WikiPickerContainer, binds the list to WikiManager.GetWikis() by the "Name" field and
 * preselects the first item. The Value getter returns the selected item's text. The setter
 * rebuilds the controls and selects the wiki named by the editor's TypeContainer, falling back to
 * the first item.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Reflection;

using Telerik.Cms.Engine;
using Telerik.Cms.Web;
using Telerik.Cms.Web.UI;
using Telerik.Framework.Web;
using Telerik.Security;
using Telerik.Security.Permissions;
using Telerik.Wiki.Security;
using Telerik.Wiki.Resources;
using Telerik.Web.UI;

namespace Telerik.Wiki.WebControls
{
    ///<summary>
    /// <para class="description">Used to pick a wiki</para>
    ///</summary>
    public class WikiPicker : WebUITypeEditor<string>
    {
        #region Template handling
        /// <summary>
        /// Fallback layout holding only the radio list; its ID "rblWikis" is the one
        /// WikiPickerContainer.WikiList looks up, so a custom template must keep it.
        /// </summary>
        private class DefaultTemplate : ITemplate
        {
            public void InstantiateIn(Control container)
            {
                container.Controls.Add(new RadioButtonList()
                {
                    ID = "rblWikis"
                });
            }
        }
        private WikiPickerContainer container;
        /// <summary>
        /// Creates the child controls
        /// </summary>
        protected override void CreateChildControls()
        {
            // Clearing first means a rebuild does not leave the old container in place.
            Controls.Clear();

            container = new WikiPickerContainer();
            this.LayoutTemplate.InstantiateIn(container);

            container.WikiList.DataSource = WikiManager.GetWikis();
            // Without a DataValueField, each item's value falls back to its text, so FindByValue
            // in the Value setter matches by wiki name.
            container.WikiList.DataTextField = "Name";
            container.WikiList.DataBind();
            // An empty wiki list leaves nothing selected, and Value then returns null.
            if (container.WikiList.Items.Count > 0)
                container.WikiList.SelectedIndex = 0;

            Controls.Add(Container);
        }
        /// <summary/>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }

        /// <summary>
        /// Holds the list of wikis.
        /// </summary>
        public class WikiPickerContainer : GenericContainer
        {
            /// <summary/>
            public RadioButtonList WikiList
            {
                get { return base.GetControl<RadioButtonList>("rblWikis", true); }
            }
        }
        /// <summary/>
        protected WikiPickerContainer Container
        {
            get
            {
                return container;
            }
        }
        private ITemplate layoutTemplate;

        /// <summary>
        /// Get or sets the layout template ITemplate the control
        /// </summary>
        [TemplateContainer(typeof(WikiPicker), BindingDirection.OneWay), Browsable(false), DefaultValue(null), PersistenceMode(PersistenceMode.InnerProperty)]
        public ITemplate LayoutTemplate
        {
            get
            {
                // Built once from LayoutTemplatePath through ControlUtils.GetTemplate, with
                // DefaultTemplate as type argument, and cached; assigning a template replaces the
                // cached one.
                if (layoutTemplate == null)
                    layoutTemplate = ControlUtils.GetTemplate<DefaultTemplate>(LayoutTemplatePath);
                return layoutTemplate;
            }
            set
            {
                layoutTemplate = value;
            }
        }


        /// <summary>
        /// Get or sets the path to the layout template for the control.
        /// </summary>
        [Category("Appearance")]
        public string LayoutTemplatePath
        {
            get
            {
                object o = ViewState["layoutTemplatePath"];
                if (o != null)
                    return (string)o;
                return null;
            }
            set
            {
                ViewState["layoutTemplatePath"] = value;
            }
        }

        WikiManager wikiManager;
        /// <summary>
        /// Used for getting the wiki items
        /// </summary>
        public WikiManager WikiManager
        {
            get
            {
                // Created on first use with the ProviderName current at that moment and reused
                // after that.
                if (wikiManager == null)
                    wikiManager = new WikiManager(this.ProviderName);
                return wikiManager;
            }
        }

        /// <summary>
        /// Gets or sets the name of the content provider. The default value is the default content provider.
        /// </summary>
        public string ProviderName
        {
            get
            {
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

        /// <summary>
        /// Gets or sets the type value of the type editor as <see cref="String"/> 
        /// </summary>
        /// <value>The resource type value</value>
        public override string Value
        {
            get
            {
                // The list is built and bound if needed before the selection is read.
                EnsureChildControls();
                // The checks cover no selection (-1) and an index past the item count.
                if (this.container != null && container.WikiList.SelectedIndex > -1 && container.WikiList.Items.Count > container.WikiList.SelectedIndex)
                    return container.WikiList.Items[container.WikiList.SelectedIndex].Text;
                return null;
            }
            set
            {
                // Rebuilding rebinds the list and reselects the first item, and the selection is
                // then cleared.
                this.RecreateChildControls();
                if (this.container != null)
                {
                    container.WikiList.ClearSelection();
                    string wikiName = null;

                    // The wiki to select is taken from a WikiName property on TypeContainer, read
                    // by reflection; when that type has no such property, the name stays null.
                    Type t = TypeContainer.GetType();
                    PropertyInfo p = t.GetProperty("WikiName");
                    if (p != null)
                        wikiName = p.GetValue(TypeContainer, null) as string;

                    // With no matching item and nothing selected, the first wiki is selected; for
                    // example, with wikis "A" and "B" and a WikiName of "C", "A" ends up selected.
                    ListItem wikiItem = container.WikiList.Items.FindByValue(wikiName);
                    if (wikiItem != null)
                    {
                        wikiItem.Selected = true;
                    }
                    else if (container.WikiList.Items.Count > 0 && container.WikiList.SelectedIndex == -1)
                    {
                        container.WikiList.Items[0].Selected = true;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Gets the HTML element name of the text button list.
        /// </summary>
        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Div;
            }
        }

    }
}
