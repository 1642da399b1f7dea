<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Cms" %>
<h2>Wikis</h2>
<p><asp:HyperLink ID="createNewButton" runat="server" Text="Create a wiki" /></p>
<telerik:RadGrid ID="WikiList" runat="server">
    <ItemTemplate>
        <asp:HyperLink ID="name" runat="server" />
        <asp:Label ID="description" runat="server" />
        <asp:LinkButton ID="deleteButton" runat="server" CommandName="Delete" Text="Delete" />
    </ItemTemplate>
</telerik:RadGrid>
<asp:Panel ID="emptyWindow" runat="server">
    There is no wiki yet. <asp:HyperLink ID="createNewEmpty" runat="server" Text="Create the first wiki" />
</asp:Panel>
