<%@ Control Language="C#" LinePragmas="false" %>
<asp:Repeater ID="commentsRepeater" runat="server">
    <HeaderTemplate><ul class="comments"></HeaderTemplate>
    <ItemTemplate><li><strong><%# HttpUtility.HtmlEncode(Eval("Author")) %></strong>: <%# HttpUtility.HtmlEncode(Eval("Text")) %></li></ItemTemplate>
    <FooterTemplate></ul></FooterTemplate>
</asp:Repeater>
<p>
    <asp:Label ID="authorTxtLbl" runat="server" Text="Your name" />
    <asp:TextBox ID="authorTxt" runat="server" />
    <asp:Label ID="authorTxt2" runat="server" />
</p>
<p>
    <asp:Label ID="commentTxtLbl" runat="server" AssociatedControlID="commentTxt" Text="Comment" />
    <asp:TextBox ID="commentTxt" runat="server" TextMode="MultiLine" />
</p>
<asp:Button ID="submitComment" runat="server" Text="Add comment" />
