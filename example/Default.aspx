<%@ Page Language="C#" Inherits="Telerik.Cms.Web.CmsPageBase" %>
<%@ Register TagPrefix="wiki" Namespace="Telerik.Wiki.WebControls" Assembly="Telerik.Wiki" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Wiki</title></head>
<body>
    <form id="form1" runat="server">
        <p><a href="<%= ResolveUrl("~/Wikis.aspx") %>">All wikis</a> | <a href="<%= ResolveUrl("~/Search.aspx") %>">Search</a> | <asp:LoginName runat="server" /> <asp:LoginStatus runat="server" /></p>
        <wiki:WikiAdmin ID="wikiAdmin" runat="server" AllowCreateWiki="true" SingleItemUrl="~/Default.aspx" />
        <wiki:WikiView ID="wikiView" runat="server" SingleItemUrl="~/Default.aspx" IndexCatalogue="WikiPages" />
    </form>
</body>
</html>
