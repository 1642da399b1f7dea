// Stand-in for the CMS host: the template-based base controls of its web UI.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Resources;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Framework.Web;
using Telerik.Security.Permissions;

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

        private GenericContainer container;

        /// <summary>The loaded template's container; the template is loaded on first use.</summary>
        public GenericContainer Container
        {
            get
            {
                EnsureChildControls();
                return container;
            }
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            container = new GenericContainer();
            ControlUtils.GetTemplate(LayoutTemplatePath, LayoutTemplateName, AssemblyInfo, LocalizationAssemblyInfo, GetType(), null).InstantiateIn(container);
            Controls.Add(container);
            InitializeControls(container);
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

    /// <summary>
    /// Opens a property editor. This stand-in's only editor picks a page of the site: its value
    /// is "page id;~/page.aspx".
    /// </summary>
    public class PropertyEditorDialog : CompositeControl
    {
        public object TypeContainer { get; set; }
        public event PropertyValueChangedEventHandler PropertyChanged;

        private string PropertyName
        {
            get { return (string)ViewState["PropertyName"]; }
            set { ViewState["PropertyName"] = value; }
        }

        public void Show(string propertyName, string editorTypeName, object value, object component)
        {
            PropertyName = propertyName;
            ChildControlsCreated = false;
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            if (PropertyName == null)
                return;
            foreach (SiteMapNode node in SiteMap.Provider.RootNode.ChildNodes)
            {
                LinkButton page = new LinkButton { Text = HttpUtility.HtmlEncode(node.Title), CommandArgument = node.Key + ";" + VirtualPathUtility.ToAppRelative(node.Url) };
                page.Command += (sender, e) =>
                {
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyValueChangedEventArgs(PropertyName, e.CommandArgument));
                    PropertyName = null;
                    ChildControlsCreated = false;
                };
                Controls.Add(page);
                Controls.Add(new LiteralControl(" "));
            }
        }
    }

    /// <summary>A button a page; pressing one selects that page.</summary>
    public class Pager : CompositeControl
    {
        public int PageCount { get; set; }
        public int SelectedPage { get; set; }
        public event EventHandler<EventArgs> SelectedPageChanged;

        protected override void CreateChildControls()
        {
            Controls.Clear();
            for (int i = 1; i <= PageCount && PageCount > 1; i++)
            {
                LinkButton page = new LinkButton { ID = "page" + i, Text = i.ToString(), CommandArgument = i.ToString() };
                page.Command += (sender, e) =>
                {
                    SelectedPage = int.Parse((string)e.CommandArgument);
                    if (SelectedPageChanged != null)
                        SelectedPageChanged(this, EventArgs.Empty);
                };
                Controls.Add(page);
                Controls.Add(new LiteralControl(" "));
            }
        }
    }

    public class SecuredObjectEventArgs : EventArgs
    {
        public Telerik.Security.Permissions.ISecuredBase SecuredObject { get; set; }
    }

    /// <summary>
    /// The rights of each role of the site on a secured object, as a grid of check boxes, with an
    /// "inherit" check box for an object that has a parent. Saving raises Updating, stores the
    /// rights (or the inheritance) and raises Changed.
    /// </summary>
    public class PermissionSet : CompositeControl
    {
        private static readonly string[] RightNames = { "View", "Create", "Modify", "Delete", "ChangePermissions" };
        private static readonly int[] RightValues = { CrudRights.View, CrudRights.Create, CrudRights.Modify, CrudRights.Delete, CrudRights.ChangePermissions };

        public object Item { get; set; }
        public object DataSource { get; set; }
        public event CancelEventHandler Updating;
        public event EventHandler Changed;
        public event EventHandler<SecuredObjectEventArgs> NeedDataSource;

        private string[] Roles { get { return Telerik.Security.Configuration.SecuritySection.Current.RoleNames; } }

        private ISecuredBase Secured
        {
            get
            {
                ISecuredBase secured = (DataSource as IEnumerable ?? new object[0]).OfType<ISecuredBase>().FirstOrDefault() ?? Item as ISecuredBase;
                if (secured == null && NeedDataSource != null)
                {
                    SecuredObjectEventArgs e = new SecuredObjectEventArgs();
                    NeedDataSource(this, e);
                    secured = e.SecuredObject;
                }
                return secured;
            }
        }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            Controls.Add(new CheckBox { ID = "inherit", Text = "Inherit the rights of the parent" });
            Table table = new Table { ID = "rights" };
            TableRow header = new TableRow();
            header.Cells.Add(new TableHeaderCell { Text = "Role" });
            foreach (string right in RightNames)
                header.Cells.Add(new TableHeaderCell { Text = right });
            table.Rows.Add(header);
            for (int r = 0; r < Roles.Length; r++)
            {
                TableRow row = new TableRow();
                row.Cells.Add(new TableCell { Text = HttpUtility.HtmlEncode(Roles[r]) });
                for (int i = 0; i < RightNames.Length; i++)
                {
                    TableCell cell = new TableCell();
                    cell.Controls.Add(new CheckBox { ID = "role" + r + RightNames[i] });
                    row.Cells.Add(cell);
                }
                table.Rows.Add(row);
            }
            Controls.Add(table);
            Button save = new Button { ID = "save", Text = "Save" };
            save.Click += (sender, e) => Save();
            Controls.Add(save);
        }

        private CheckBox Box(int role, int right) { return (CheckBox)FindControl("role" + role + RightNames[right]); }

        private void Save()
        {
            ISecuredBase secured = Secured;
            CancelEventArgs e = new CancelEventArgs();
            if (Updating != null)
                Updating(this, e);
            if (secured == null || e.Cancel)
                return;
            CheckBox inherit = (CheckBox)FindControl("inherit");
            if (secured.Parent != null && inherit.Checked != secured.InheritsPermissions)
            {
                if (inherit.Checked)
                    secured.SetInheritance();
                else
                    secured.BreakInheritance(false);
            }
            else if (!secured.InheritsPermissions || secured.Parent == null)
            {
                for (int r = 0; r < Roles.Length; r++)
                {
                    int rights = 0;
                    for (int i = 0; i < RightNames.Length; i++)
                        rights |= Box(r, i).Checked ? RightValues[i] : 0;
                    PermissionManager.Default.SetRights(secured, Roles[r], rights);
                }
            }
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            EnsureChildControls();
            ISecuredBase secured = Secured;
            CheckBox inherit = (CheckBox)FindControl("inherit");
            inherit.Visible = secured != null && secured.Parent != null;
            inherit.Checked = secured != null && secured.InheritsPermissions;
            inherit.Enabled = Enabled;
            for (int r = 0; r < Roles.Length; r++)
            {
                int rights = secured == null ? 0 : PermissionManager.Default.GetRights(secured, Roles[r]);
                for (int i = 0; i < RightNames.Length; i++)
                {
                    Box(r, i).Checked = (rights & RightValues[i]) != 0;
                    Box(r, i).Enabled = Enabled && !(secured != null && secured.Parent != null && secured.InheritsPermissions);
                }
            }
            FindControl("save").Visible = Enabled;
        }
    }

    /// <summary>
    /// A back-end view. A view with views of its own shows one of them, chosen by the "view" query
    /// string entry (the path of view names from the control panel), with a menu of them at the
    /// control panel; the other views show their layout template. "Param" carries the item.
    /// </summary>
    internal interface IHostedView
    {
        bool IsHostedView { get; set; }
    }

    public class ViewModeControl<THost> : CompositeControl, IHostedView where THost : Control
    {
        private class ViewInfo
        {
            public string Name;
            public Type Type;
            public string Title;
        }

        private readonly List<ViewInfo> views = new List<ViewInfo>();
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
            get { return ControlUtils.FindParent<THost>(Parent); }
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
        public bool IsHostedView { get; set; }

        /// <summary>The view names from the control panel down to this control.</summary>
        protected string ViewPath
        {
            get
            {
                List<string> names = new List<string>();
                for (Control c = this; c != null; c = c.Parent)
                {
                    if (c is IHostedView && ((IHostedView)c).IsHostedView)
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
            views.Add(new ViewInfo
            {
                Name = name ?? typeof(TView).Name,
                Type = typeof(TView),
                Title = resources != null && titleKey != null ? resources.GetString(titleKey) ?? titleKey : typeof(TView).Name
            });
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
                ViewInfo view = views.FirstOrDefault(v => v.Name == wanted) ?? views[0];
                if (!IsHostedView)
                {
                    BulletedList menu = new BulletedList { ID = "views", DisplayMode = BulletedListDisplayMode.HyperLink, CssClass = "views" };
                    foreach (ViewInfo item in views)
                        menu.Items.Add(new ListItem(item.Title, Command(item.Name, null, null)));
                    Controls.Add(menu);
                }
                Control control = (Control)Activator.CreateInstance(view.Type);
                control.ID = view.Name;
                ((IHostedView)control).IsHostedView = true;
                Controls.Add(control);
                return;
            }
            Container = new GenericContainer();
            ControlUtils.GetTemplate(LayoutTemplatePath, LayoutTemplateName, GetType(), LocalizationAssemblyInfo, GetType(), AdditionalTemplateKey).InstantiateIn(Container);
            Controls.Add(Container);
            string message = Context.Request.QueryString["Message"];
            if (!string.IsNullOrEmpty(message))
                Controls.AddAt(0, new MessageControl { ID = "hostMessage", Message = message, Mode = MessageMode.Success });
            InitializeControls(Container);
        }

        protected virtual void InitializeControls(Control viewContainer)
        {
        }

        /// <summary>A URL of this page that opens the view at the path, for the provider shown now.</summary>
        private string Command(string path, string param, string message)
        {
            string url = Context.Request.Path + "?view=" + HttpUtility.UrlEncode(path);
            string provider = Context.Request.QueryString["provider"];
            if (!string.IsNullOrEmpty(provider))
                url += "&provider=" + HttpUtility.UrlEncode(provider);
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

        /// <summary>Opens a view of the control panel's own views.</summary>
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

    /// <summary>A control panel with a choice of content provider, shown when there are several.</summary>
    public class ProviderControlPanel<THost> : ViewModeControl<THost> where THost : Control
    {
        public virtual string ProviderSelectorPanelTitle { get; set; }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            if (Telerik.Cms.Engine.ContentManager.Providers.Count > 1)
            {
                StringBuilder selector = new StringBuilder("<h2>" + HttpUtility.HtmlEncode(ProviderSelectorPanelTitle) + "</h2><ul class=\"providers\">");
                foreach (string name in Telerik.Cms.Engine.ContentManager.Providers.Keys)
                {
                    if (name == ProviderName)
                        selector.AppendFormat("<li class=\"selected\">{0}</li>", HttpUtility.HtmlEncode(name));
                    else
                        selector.AppendFormat("<li><a href=\"{0}?provider={1}\">{2}</a></li>", Context.Request.Path, HttpUtility.UrlEncode(name), HttpUtility.HtmlEncode(name));
                }
                Controls.AddAt(0, new LiteralControl(selector.Append("</ul>").ToString()));
            }
        }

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
