/*
 * Edits settings for a wiki index through a layout template: a provider list and a page URL box. A
 * property editor dialog, opened by a button, sets the URL. InitSettings must be called before
 * child controls are created, or stored values are not shown. GetSettings builds a new dictionary
 * with the keys "WikiProvider" and "WikiPageUrl" from the current selections. Providers are added
 * only when more than one generic content provider is configured, and only those the user may
 * view. The provider row is hidden unless the list offers a choice.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using System.Resources;
using Telerik.Wiki.Resources;

using Telerik.Cms.Web.UI;
using Telerik.Framework.Search;
using Telerik.Wiki.Security;
using Telerik.Wiki.Data;
using Telerik.Wiki.Configuration;
using Telerik.Cms.Engine.WebControls.Admin;
using Telerik.Framework.Web;

namespace Telerik.Wiki.WebControls
{
    public class WikiIndexSettingsControl : CompositeControl, ISettingsControl
    {
        protected class DefaultTemplate : ITemplate
        {
            public void InstantiateIn(Control container)
            {

            }
        }

        /// <summary>
        /// Typed access, by control ID, to the controls instantiated from the template.
        /// </summary>
        protected class ControlContainer : GenericContainer
        {
            public ListControl ProviderName
            {
                get
                {
                    return GetControl<ListControl>("wikiProvider", true);
                }
            }

            public IEditableTextControl SingleWikiUrl
            {
                get
                {
                    return GetControl<IEditableTextControl>("singleWikiUrl", true);
                }
            }

            public IButtonControl SelectWikiUrl
            {
                get
                {
                    return GetControl<IButtonControl>("selectSingleWikiUrl", true);
                }
            }

            public HtmlGenericControl ProviderNameLi
            {
                get
                {
                    return GetControl<HtmlGenericControl>("providerNameLi", true);
                }
            }
        }

        private const string layoutTemplateName = "Telerik.Wiki.Resources.ControlTemplates.Backend.WikiIndexSettingsControl.ascx";

        /// <summary>
        /// Captured in CreateChildControls. The command and dialog handlers use it to find
        /// SingleWikiUrl by name.
        /// </summary>
        private PropertyDescriptorCollection properties;

        private ITemplate controlTemplate;
        private ControlContainer ctrlContainer;

        /// <summary>
        /// Holds the values from InitSettings, and is replaced by a fresh dictionary in
        /// GetSettings.
        /// </summary>
        private IDictionary<string, string> settings;

        private PropertyEditorDialog editorDialog;


        private string controlTemplatePath;
        public string ControlTemplatePath
        {
            get
            {
                return controlTemplatePath;
            }
            set
            {
                controlTemplatePath = value;
            }
        }

        public ITemplate ControlTemplate
        {
            get
            {
                // Resolved on first access and then cached, so ControlTemplatePath must be set
                // before then.
                if (controlTemplate == null)
                    controlTemplate = ControlUtils.GetTemplate(ControlTemplatePath, LayoutTemplateName, GetType(), GetType(), GetType(), ProviderName);

                return controlTemplate;
            }
            set { controlTemplate = value; }
        }

        public string ProviderName
        {
            get
            {
                object provider = ViewState["ProviderName"];
                // Empty string until a provider is chosen or loaded from settings.
                if (provider == null)
                    return string.Empty;
                else
                    return (string)provider;
            }
            set
            {
                ViewState["ProviderName"] = value;
            }
        }

        public string SingleWikiUrl
        {
            get
            {
                // ctrlContainer is null until CreateChildControls runs, so this property works
                // only after the child controls exist.
                if (this.ctrlContainer.SingleWikiUrl != null)
                    return this.ctrlContainer.SingleWikiUrl.Text;
                else
                    return string.Empty;
            }
            set
            {
                this.ctrlContainer.SingleWikiUrl.Text = value;
            }
        }

        protected virtual string LayoutTemplateName
        {
            get { return layoutTemplateName; }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        public override void RenderBeginTag(HtmlTextWriter writer)
        {
        }
        public override void RenderEndTag(HtmlTextWriter writer)
        {
        }

        protected override void CreateChildControls()
        {
            this.ctrlContainer = new ControlContainer();
            this.ControlTemplate.InstantiateIn(this.ctrlContainer);

            this.properties = TypeDescriptor.GetProperties(this);
            // The descriptor's name becomes the command argument that tells the dialog which
            // property to edit.
            PropertyDescriptor selectSingleWikiUrlProperty = this.properties.Find("SingleWikiUrl", false);

            editorDialog = new PropertyEditorDialog();
            // The dialog edits properties of this control, and its change event writes back
            // through editorDialog_PropertyChanged.
            editorDialog.TypeContainer = this;
            editorDialog.PropertyChanged += new PropertyValueChangedEventHandler(editorDialog_PropertyChanged);
            this.Controls.Add(editorDialog);

            string[] providerKeys = null;

            int count = ConfigHelper.Handler.GenericContentProviders.Count;
            // With a single configured provider, nothing is added from configuration.
            if (count > 1)
            {
                int index = 0;
                // Sized for all providers. Slots for providers the user may not view stay null and
                // are skipped below. For example, three providers with two viewable give [a, b,
                // null].
                providerKeys = new string[count];
                foreach (GenericContentElement element in ConfigHelper.Handler.GenericContentProviders)
                {
                    // Checks View rights on each provider's own security root.
                    WikiGlobalPermission perms = new WikiGlobalPermission((WikiGlobalPermissions)WikiManager.SecurityRoots[element.ProviderName], Telerik.Security.Permissions.CrudRights.View);
                    if (perms.CheckDemand())
                    {
                        providerKeys[index++] = element.ProviderName;
                    }
                }
            }

            ListControl providers = this.ctrlContainer.ProviderName;

            if (providerKeys != null)
            {
                foreach (string key in providerKeys)
                {
                    if (!string.IsNullOrEmpty(key))
                    {
                        // Underscores are shown as spaces, while the value keeps them: "Main_Wiki"
                        // displays as "Main Wiki".
                        ListItem item = new ListItem(key.Replace('_', ' '), key);
                        providers.Items.Add(item);
                    }
                }
            }

            // Shown only when there are at least two providers to choose from.
            this.ctrlContainer.ProviderNameLi.Visible = providers.Items.Count > 1;

            // The command name carries the type name of the URL editor, which the handler passes
            // to the dialog.
            this.ctrlContainer.SelectWikiUrl.CommandName = "Telerik.Cms.Web.UI.PageIndexUrlWebEditor, Telerik.Cms";
            this.ctrlContainer.SelectWikiUrl.CommandArgument = selectSingleWikiUrlProperty.Name;
            this.ctrlContainer.SelectWikiUrl.Command += new CommandEventHandler(SelectSingleWikiUrl_Command);

            this.ctrlContainer.ProviderName.SelectedIndexChanged += new EventHandler(ProviderName_SelectedIndexChanged);

            if (this.settings != null && this.settings.Count > 0)
            {
                // A provider missing from the list, for example one the user may not view, is
                // not selected, since setting SelectedValue to it throws.
                this.ProviderName = this.settings["WikiProvider"];
                if (providers.Items.FindByValue(this.ProviderName) != null)
                    providers.SelectedValue = this.ProviderName;
                // Both keys are read with the indexer. A non-empty settings dictionary lacking
                // either key throws KeyNotFoundException.
                this.ctrlContainer.SingleWikiUrl.Text = this.settings["WikiPageUrl"];
            }

            this.Controls.Add(this.ctrlContainer);
        }

        private void ProviderName_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Keeps the view-state provider name in step with the list.
            this.ProviderName = ((ListControl)sender).SelectedValue;
        }

        void SelectSingleWikiUrl_Command(object sender, CommandEventArgs e)
        {
            string propertyName = (string)e.CommandArgument;
            PropertyDescriptor descriptor = this.properties.Find(propertyName, false);
            // Passes the property's current value, as a string, to the dialog.
            object propertyValue = descriptor.Converter.ConvertToInvariantString(descriptor.GetValue(this));

            // Opens the dialog with the editor type named in CommandName for the property named in
            // the argument.
            editorDialog.Show(propertyName, e.CommandName, propertyValue, this);
        }

        void editorDialog_PropertyChanged(object source, PropertyValueChangedEventArgs e)
        {
            string propertyValue = (string)e.PropertyValue;
            // Expects a value with at least two ";"-separated parts and uses the second. For
            // example, "x;/wiki.aspx" sets "/wiki.aspx".
            string[] items = propertyValue.Split(';');

            // Setting through the descriptor goes through the SingleWikiUrl setter, which writes
            // into the text box.
            this.SetProperty(this, this.properties, e.PropertyName, items[1]);
        }

        void SetProperty(object component, PropertyDescriptorCollection properties, string name, object value)
        {
            PropertyDescriptor descriptor = properties.Find(name, false);
            descriptor.SetValue(component, value);
        }

        public void InitSettings(IDictionary<string, string> settings)
        {
            this.settings = settings;
        }

        public IDictionary<string, string> GetSettings()
        {
            // A new dictionary each call, so the dictionary from InitSettings is not changed.
            this.settings = new Dictionary<string, string>();
            // Also updates ProviderName, so the property matches what is returned.
            this.settings["WikiProvider"] = this.ProviderName = this.ctrlContainer.ProviderName.SelectedValue;
            this.settings["WikiPageUrl"] = this.ctrlContainer.SingleWikiUrl.Text;

            return this.settings;
        }
    }
}
