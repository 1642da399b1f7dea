<%@ Control Language="C#" LinePragmas="false" %>
<h2>Comment on <asp:Label ID="parentItem" runat="server" /></h2>
<asp:HyperLink ID="parentLink" runat="server" Visible="false" />
<p><asp:Label ID="authorLbl" runat="server" AssociatedControlID="author" Text="Author" /> <asp:TextBox ID="author" runat="server" /></p>
<p><asp:Label ID="textLbl" runat="server" AssociatedControlID="text" Text="Comment" /> <asp:TextBox ID="text" runat="server" TextMode="MultiLine" /></p>
<p><asp:CheckBox ID="visible" runat="server" Text="Shown on the site" /></p>
<asp:Button ID="save" runat="server" Text="Save" />
<asp:Button ID="cancel" runat="server" Text="Cancel" />
