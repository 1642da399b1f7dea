<%@ Page Language="C#" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="System.Reflection" %>
<%@ Import Namespace="Telerik.Cms.Web.UI" %>
<%@ Import Namespace="Telerik.Framework.Web.Design" %>
<%@ Import Namespace="Telerik.Wiki.WebControls" %>
<script runat="server">
    // What the CMS page editor does for a WikiView on a page: it opens the designer that the
    // control's ControlDesigner attribute names, and the editors that the WebEditor attributes of
    // its properties name. The edited properties are kept in the session, as the page keeps them.
    private readonly WikiView view = new WikiView();
    private readonly Dictionary<string, Control> editors = new Dictionary<string, Control>();

    private static readonly string[] Properties = { "WikiName", "WikiPage", "IndexCatalogue" };

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        foreach (string name in Properties)
            typeof(WikiView).GetProperty(name).SetValue(view, Session["design." + name], null);

        var designerType = ((ControlDesignerAttribute)typeof(WikiView).GetCustomAttributes(typeof(ControlDesignerAttribute), false)[0]).DesignerTypeName;
        var designer = (Telerik.Cms.Engine.WebControls.Design.ContentViewDesignerBase)Activator.CreateInstance(Type.GetType(designerType, true));
        designer.ID = "designer";
        designer.Component = view;
        designerPanel.Controls.Add(designer);

        foreach (PropertyInfo property in typeof(WikiView).GetProperties())
        {
            var editor = (WebEditorAttribute)Attribute.GetCustomAttribute(property, typeof(WebEditorAttribute));
            Type editorType = editor == null ? null : Type.GetType(editor.EditorTypeName);
            if (editorType == null)
                continue;
            var control = (Control)Activator.CreateInstance(editorType);
            control.ID = "editor" + property.Name;
            editorType.GetProperty("TypeContainer").SetValue(control, view, null);
            editors[property.Name] = control;
            editorsPanel.Controls.Add(new LiteralControl("<h3>" + property.Name + "</h3>"));
            editorsPanel.Controls.Add(control);
            var apply = new Button { ID = "apply" + property.Name, Text = "Apply", CommandArgument = property.Name };
            apply.Command += Apply;
            editorsPanel.Controls.Add(apply);
        }
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        if (!IsPostBack)
            ShowValues();
    }

    // Each editor shows the value the view has now.
    private void ShowValues()
    {
        foreach (var editor in editors)
            editor.Value.GetType().GetProperty("Value").SetValue(editor.Value, typeof(WikiView).GetProperty(editor.Key).GetValue(view, null), null);
    }

    private void Apply(object sender, CommandEventArgs e)
    {
        Control editor = editors[(string)e.CommandArgument];
        typeof(WikiView).GetProperty((string)e.CommandArgument).SetValue(view, editor.GetType().GetProperty("Value").GetValue(editor, null), null);
        ShowValues();
    }

    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        foreach (string name in Properties)
            Session["design." + name] = typeof(WikiView).GetProperty(name).GetValue(view, null);
        wikiName.Text = HttpUtility.HtmlEncode(view.WikiName);
        wikiPage.Text = HttpUtility.HtmlEncode(view.WikiPage);
        indexCatalogue.Text = HttpUtility.HtmlEncode(view.IndexCatalogue);
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server"><title>Page editor: WikiView</title></head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager runat="server" />
        <p><a href="<%= ResolveUrl("~/Default.aspx") %>">Site</a> | <asp:LoginName runat="server" /> <asp:LoginStatus runat="server" /></p>
        <h1>WikiView on the page</h1>
        <dl>
            <dt>WikiName</dt><dd><asp:Label ID="wikiName" runat="server" /></dd>
            <dt>WikiPage</dt><dd><asp:Label ID="wikiPage" runat="server" /></dd>
            <dt>IndexCatalogue</dt><dd><asp:Label ID="indexCatalogue" runat="server" /></dd>
        </dl>
        <asp:PlaceHolder ID="designerPanel" runat="server" />
        <h2>Property editors</h2>
        <asp:PlaceHolder ID="editorsPanel" runat="server" />
    </form>
</body>
</html>
