<%@ Control Language="C#" LinePragmas="false" %>
<p>Page that shows the wiki pages: <asp:Label ID="resultsPageUrl" runat="server" /></p>
