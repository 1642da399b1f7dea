<%@ Control Language="C#" LinePragmas="false" %>
<h2>Categories</h2>
<asp:Repeater ID="categoriesList" runat="server">
    <HeaderTemplate><ul class="categories"></HeaderTemplate>
    <ItemTemplate><li><%# HttpUtility.HtmlEncode(Eval("CategoryName")) %></li></ItemTemplate>
    <FooterTemplate></ul></FooterTemplate>
</asp:Repeater>
