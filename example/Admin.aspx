<%@ Page Language="C#" %>
<%@ Import Namespace="Telerik.Wiki" %>
<%@ Register TagPrefix="search" Namespace="Telerik.Search.WebControls" Assembly="Telerik.Cms" %>
<script runat="server">
    // The CMS back end: the module's texts and toolbox, and its control panel.
    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        WikiModule module = new WikiModule();
        moduleTitle.Text = HttpUtility.HtmlEncode(module.Title);
        moduleDescription.Text = HttpUtility.HtmlEncode(module.Description);
        toolbox.DataSource = module.Controls;
        toolbox.DataBind();
        controlPanel.Controls.Add(module.CreateControlPanel(this));
        indexing.Module = module;
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server"><title>Wiki administration</title></head>
<body>
    <form id="form1" runat="server">
        <p><a href="<%= ResolveUrl("~/Default.aspx") %>">Site</a> | <asp:LoginName runat="server" /> <asp:LoginStatus runat="server" /></p>
        <h1><asp:Literal ID="moduleTitle" runat="server" /></h1>
        <p><asp:Literal ID="moduleDescription" runat="server" /></p>
        <h2>Toolbox</h2>
        <asp:Repeater ID="toolbox" runat="server">
            <HeaderTemplate><ul class="toolbox"></HeaderTemplate>
            <ItemTemplate><li><%# HttpUtility.HtmlEncode(Eval("DisplayName")) %>: <%# HttpUtility.HtmlEncode(Eval("Description")) %></li></ItemTemplate>
            <FooterTemplate></ul></FooterTemplate>
        </asp:Repeater>
        <asp:PlaceHolder ID="controlPanel" runat="server" />
        <h2>Search indexes</h2>
        <search:IndexingAdmin ID="indexing" runat="server" />
    </form>
</body>
</html>
