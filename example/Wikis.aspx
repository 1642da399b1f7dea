<%@ Page Language="C#" %>
<%@ Register TagPrefix="wiki" Namespace="Telerik.Wiki.WebControls" Assembly="Telerik.Wiki" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Wikis</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Wikis</h1>
        <wiki:WikiView ID="wikiList" runat="server" BehaviorMode="MasterDataSourceItem" SingleItemUrl="~/Default.aspx" />
    </form>
</body>
</html>
