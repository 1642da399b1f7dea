<%@ Page Language="C#" %>
<%@ Register TagPrefix="wiki" Namespace="Telerik.Wiki.WebControls.Search" Assembly="Telerik.Wiki" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Search the wikis</title></head>
<body>
    <form id="form1" runat="server">
        <p><a href="<%= ResolveUrl("~/Default.aspx") %>">Wiki</a> | <asp:LoginName runat="server" /> <asp:LoginStatus runat="server" /></p>
        <wiki:WikiSearchBox ID="searchBox" runat="server" ResultUrl="~/Search.aspx" IndexCatalogue="WikiPages" />
        <wiki:WikiCombinedSearchResult ID="searchResult" runat="server" ResultUrl="~/Default.aspx" IndexCatalogue="WikiPages" />
    </form>
</body>
</html>
