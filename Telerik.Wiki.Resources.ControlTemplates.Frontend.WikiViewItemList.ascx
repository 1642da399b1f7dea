<%@ Control Language="C#" LinePragmas="false" %>
<asp:Repeater ID="contentList" runat="server">
    <HeaderTemplate><ul class="wikis"></HeaderTemplate>
    <ItemTemplate>
        <li><asp:HyperLink ID="fullContent1" runat="server"><asp:Literal ID="Name" runat="server" /></asp:HyperLink>
            (<asp:Literal ID="Wiki" runat="server" />, <asp:Literal ID="dateCreated" runat="server" />)</li>
    </ItemTemplate>
    <FooterTemplate></ul></FooterTemplate>
</asp:Repeater>
