<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Sign in</title></head>
<body>
    <form id="form1" runat="server">
        <asp:Login ID="login" runat="server" />
    </form>
</body>
</html>
