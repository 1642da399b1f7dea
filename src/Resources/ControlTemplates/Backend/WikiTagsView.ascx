<%@ Control Language="C#" LinePragmas="false" %>
<h2>Tags</h2>
<asp:Repeater ID="tagsList" runat="server">
    <HeaderTemplate><ul class="tags"></HeaderTemplate>
    <ItemTemplate><li><%# HttpUtility.HtmlEncode(Eval("TagName")) %></li></ItemTemplate>
    <FooterTemplate></ul></FooterTemplate>
</asp:Repeater>
