<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="cms" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<cms:CssFileLink ID="CssFileLink1" runat="server" />
<asp:Panel ID="initialContainer" runat="server">
    <asp:Panel ID="createWikiButtonContainer" runat="server"><h2>Create a wiki</h2></asp:Panel>
    <asp:Panel ID="createWikiContainer" runat="server">
        <asp:Label ID="wikiNameLbl" runat="server" AssociatedControlID="wikiName" Text="Wiki name" />
        <asp:TextBox ID="wikiName" runat="server" />
        <asp:RequiredFieldValidator ID="validator1" runat="server" ControlToValidate="wikiName" ValidationGroup="WikiName" Display="Dynamic" Text="Enter a name." />
        <asp:CustomValidator ID="nameValidator1" runat="server" ControlToValidate="wikiName" ValidationGroup="WikiName" Display="Dynamic" Text="A wiki with this name already exists." />
        <asp:Button ID="createWiki" runat="server" Text="Create wiki" ValidationGroup="WikiName" />
    </asp:Panel>
    <asp:Panel ID="createPageButtonContainer" runat="server"><h2>Create a page</h2></asp:Panel>
    <asp:Panel ID="createPageContainer" runat="server">
        <asp:Label ID="wikiPageLbl" runat="server" AssociatedControlID="wikiPage" Text="Page name" />
        <asp:TextBox ID="wikiPage" runat="server" />
        <asp:RequiredFieldValidator ID="validator2" runat="server" ControlToValidate="wikiPage" ValidationGroup="WikiPage" Display="Dynamic" Text="Enter a name." />
        <asp:Button ID="createPage" runat="server" Text="Create page" ValidationGroup="WikiPage" />
        <asp:Label ID="pageErrorMessage" runat="server" CssClass="error" />
    </asp:Panel>
</asp:Panel>
<asp:PlaceHolder ID="scriptContainer" runat="server" />
