// Stand-in for the CMS host: the template-based base controls of its web UI.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Resources;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Framework.Web;

namespace Telerik.Cms.Web.UI
{
    /// <summary>Holds a template's controls and finds them by ID, as FindControl does: not inside naming containers other than the loaded template itself.</summary>
    public class GenericContainer : Control, INamingContainer
    {
        public T GetControl<T>(string id, bool required) where T : class
        {
            T found = Find<T>(this, id);
            if (found == null && required)
                throw new InvalidOperationException(string.Format("The template has no {0} control with the ID \"{1}\".", typeof(T).Name, id));
            return found;
        }

        public T GetControl<T>() where T : class
        {
            return Find<T>(this, null);
        }

        internal static T Find<T>(Control parent, string id) where T : class
        {
            foreach (Control child in parent.Controls)
            {
                if ((id == null || child.ID == id) && child is T)
                    return child as T;
                if (child is INamingContainer && !(child is UserControl))
                    continue;
                T found = Find<T>(child, id);
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    /// <summary>A control whose markup comes from its layout template.</summary>
    public class SimpleControl : CompositeControl
    {
        private Type assemblyInfo;

        public virtual string LayoutTemplatePath
        {
            get { return (string)ViewState["LayoutTemplatePath"]; }
            set { ViewState["LayoutTemplatePath"] = value; }
        }

        public virtual string LayoutTemplateName { get { return null; } }

        public virtual Type AssemblyInfo
        {
            get { return assemblyInfo ?? GetType(); }
            set { assemblyInfo = value; }
        }

        public virtual Type LocalizationAssemblyInfo { get; set; }

        public GenericContainer Container { get; private set; }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            Container = new GenericContainer();
            ControlUtils.GetTemplate(LayoutTemplatePath, LayoutTemplateName, AssemblyInfo, LocalizationAssemblyInfo, GetType(), null).InstantiateIn(Container);
            Controls.Add(Container);
            InitializeControls(Container);
        }

        protected virtual void InitializeControls(Control controlContainer)
        {
        }
    }

    public enum MessageMode { Info, Success, Error }

    public class MessageControl : Label
    {
        public string Message { get { return Text; } set { Text = HttpUtility.HtmlEncode(value); } }

        public MessageMode Mode
        {
            get { return (MessageMode)(ViewState["Mode"] ?? MessageMode.Info); }
            set { ViewState["Mode"] = value; CssClass = value.ToString().ToLowerInvariant(); }
        }
    }

    /// <summary>Links a style sheet embedded in an assembly; this stand-in ships none, so it renders nothing.</summary>
    public class FileSelector : Control
    {
        public Type AssemblyInfo { get; set; }
        public string FileName { get; set; }
    }

    public class CssFileLink : FileSelector
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class CmsPersistableAttribute : Attribute
    {
        public CmsPersistableAttribute(bool persistable) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class CmsBrowsableAttribute : Attribute
    {
        public CmsBrowsableAttribute(bool browsable) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class WebEditorAttribute : Attribute
    {
        public WebEditorAttribute(string editorTypeName) { EditorTypeName = editorTypeName; }
        public string EditorTypeName { get; private set; }
    }

    /// <summary>A property editor: it edits one value of the object in TypeContainer.</summary>
    public abstract class WebUITypeEditor<T> : CompositeControl
    {
        public object TypeContainer { get; set; }
        public abstract T Value { get; set; }
    }

    public class PropertyValueChangedEventArgs : EventArgs
    {
        public PropertyValueChangedEventArgs(string propertyName, object propertyValue)
        {
            PropertyName = propertyName;
            PropertyValue = propertyValue;
        }

        public string PropertyName { get; private set; }
        public object PropertyValue { get; private set; }
    }

    public delegate void PropertyValueChangedEventHandler(object source, PropertyValueChangedEventArgs e);

    /// <summary>Opens a property editor; this stand-in's editor is a text box for the value.</summary>
    public class PropertyEditorDialog : CompositeControl
    {
        public object TypeContainer { get; set; }
        public event PropertyValueChangedEventHandler PropertyChanged;

        public void Show(string propertyName, string editorTypeName, object value, object component)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyValueChangedEventArgs(propertyName, value));
        }
    }

    public class Pager : CompositeControl
    {
        public int PageCount { get; set; }
        public int SelectedPage { get; set; }
        public event EventHandler<EventArgs> SelectedPageChanged;

        protected void OnSelectedPageChanged(EventArgs e)
        {
            if (SelectedPageChanged != null)
                SelectedPageChanged(this, e);
        }
    }

    public class SecuredObjectEventArgs : EventArgs
    {
        public Telerik.Security.Permissions.ISecuredBase SecuredObject { get; set; }
    }

    /// <summary>The rights of each role on a secured object, as check boxes.</summary>
    public class PermissionSet : CompositeControl
    {
        public object Item { get; set; }
        public object DataSource { get; set; }
        public event CancelEventHandler Updating;
        public event EventHandler Changed;
        public event EventHandler<SecuredObjectEventArgs> NeedDataSource;

        protected bool OnUpdating()
        {
            CancelEventArgs e = new CancelEventArgs();
            if (Updating != null)
                Updating(this, e);
            return !e.Cancel;
        }

        protected void OnChanged()
        {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }

        protected Telerik.Security.Permissions.ISecuredBase OnNeedDataSource()
        {
            SecuredObjectEventArgs e = new SecuredObjectEventArgs();
            if (NeedDataSource != null)
                NeedDataSource(this, e);
            return e.SecuredObject;
        }
    }

    /// <summary>
    /// A back-end view. A view with views of its own shows one of them, chosen by the "view" query
    /// string entry (the path of view names from the control panel); the other views show their
    /// layout template.
    /// </summary>
    public class ViewModeControl<THost> : CompositeControl where THost : Control
    {
        private readonly List<KeyValuePair<string, Type>> views = new List<KeyValuePair<string, Type>>();
        private string title;

        public virtual string Title
        {
            get { return title; }
            set { title = value; }
        }

        public virtual string LayoutTemplatePath
        {
            get { return (string)ViewState["LayoutTemplatePath"]; }
            set { ViewState["LayoutTemplatePath"] = value; }
        }

        protected virtual string LayoutTemplateName { get { return null; } }

        protected virtual string AdditionalTemplateKey { get { return null; } }

        public virtual Type LocalizationAssemblyInfo { get; set; }

        public GenericContainer Container { get; private set; }

        public THost Host
        {
            get
            {
                Control parent = Parent;
                while (parent != null && !(parent is THost))
                    parent = parent.Parent;
                return (THost)parent;
            }
        }

        public Guid ParentId
        {
            get
            {
                Guid id;
                return Guid.TryParse(Context.Request.QueryString["Param"], out id) ? id : Guid.Empty;
            }
        }

        /// <summary>Set on a view that a host made; the control panel itself is none.</summary>
        public bool IsHostedView { get; private set; }

        /// <summary>The view names from the control panel down to this control.</summary>
        protected string ViewPath
        {
            get
            {
                List<string> names = new List<string>();
                for (Control c = this; c != null; c = c.Parent)
                {
                    System.Reflection.PropertyInfo hosted = c.GetType().GetProperty("IsHostedView");
                    if (hosted != null && (bool)hosted.GetValue(c, null))
                        names.Insert(0, c.ID);
                }
                return string.Join("/", names);
            }
        }

        protected virtual void CreateViews()
        {
        }

        protected void AddView<TView>(string name, string titleKey, string descriptionKey, string permission, ResourceManager resources) where TView : Control
        {
            views.Add(new KeyValuePair<string, Type>(name ?? typeof(TView).Name, typeof(TView)));
        }

        protected void AddView<TView>() where TView : Control
        {
            AddView<TView>(null, null, null, null, null);
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            views.Clear();
            CreateViews();
            if (views.Count > 0)
            {
                string[] path = (Context.Request.QueryString["view"] ?? string.Empty).Split('/');
                int depth = ViewPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Length;
                string wanted = depth < path.Length ? path[depth] : null;
                KeyValuePair<string, Type> view = views.FirstOrDefault(v => v.Key == wanted);
                if (view.Value == null)
                    view = views[0];
                Control control = (Control)Activator.CreateInstance(view.Value);
                control.ID = view.Key;
                control.GetType().GetProperty("IsHostedView").SetValue(control, true, null);
                Controls.Add(control);
                return;
            }
            Container = new GenericContainer();
            ControlUtils.GetTemplate(LayoutTemplatePath, LayoutTemplateName, GetType(), LocalizationAssemblyInfo, GetType(), AdditionalTemplateKey).InstantiateIn(Container);
            Controls.Add(Container);
            InitializeControls(Container);
        }

        protected virtual void InitializeControls(Control viewContainer)
        {
        }

        private string Command(string path, string param, string message)
        {
            string url = Context.Request.Path + "?view=" + HttpUtility.UrlEncode(path);
            if (!string.IsNullOrEmpty(param))
                url += "&Param=" + HttpUtility.UrlEncode(param);
            if (!string.IsNullOrEmpty(message))
                url += "&Message=" + HttpUtility.UrlEncode(message);
            return url;
        }

        private string HostPath
        {
            get
            {
                string path = ViewPath;
                int slash = path.LastIndexOf('/');
                return slash < 0 ? string.Empty : path.Substring(0, slash + 1);
            }
        }

        protected string CreateHostViewCommand<TView>() { return CreateHostViewCommand<TView>(null, null); }

        protected string CreateHostViewCommand<TView>(string param) { return CreateHostViewCommand<TView>(null, param); }

        protected string CreateHostViewCommand<TView>(string message, string param)
        {
            return Command(HostPath + typeof(TView).Name, param, message);
        }

        protected string CreateRootViewCommand(Type rootType, Type viewType)
        {
            return Command(viewType.Name, null, null);
        }

        protected void NavigateHostCommand<TView>(string param, string message)
        {
            Context.Response.Redirect(CreateHostViewCommand<TView>(message, param));
        }
    }
}

namespace Telerik.Cms.Web.UI.Backend
{
    using Telerik.Cms.Web.UI;

    /// <summary>A control panel with a choice of content provider.</summary>
    public class ProviderControlPanel<THost> : ViewModeControl<THost> where THost : Control
    {
        public virtual string ProviderSelectorPanelTitle { get; set; }

        public string ProviderName
        {
            get
            {
                string name = Context.Request.QueryString["provider"];
                return string.IsNullOrEmpty(name) ? GetDefaultProviderName() : name;
            }
        }

        protected virtual string GetDefaultProviderName()
        {
            return null;
        }
    }

    public class GenericControlPanel
    {
    }
}

namespace Telerik.ItemTemplates
{
    public class DateTimeLiteral : Literal
    {
        public string Format { get; set; }
        public DateTime Date
        {
            get { return (DateTime)(ViewState["Date"] ?? DateTime.MinValue); }
            set { ViewState["Date"] = value; Text = value.ToString(Format ?? "dd MMM yyyy"); }
        }
    }
}

namespace Telerik.Personalization
{
    /// <summary>Personal settings; this stand-in keeps none, so every value is its default.</summary>
    public class PersonalizationManager
    {
        public static readonly PersonalizationManager DefaultInstance = new PersonalizationManager();

        public T GetModuleValue<T>(string key, string moduleName)
        {
            return default(T);
        }

        public T GetGlobalValue<T>(string key, T defaultValue)
        {
            return defaultValue;
        }
    }
}
