<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Cms" %>
<%@ Register TagPrefix="cms" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<p><asp:HyperLink ID="BackButton1" runat="server" Text="All wikis" /></p>
<telerik:RadTabStrip ID="tabStrip" runat="server">
    <Tabs>
        <telerik:RadTab Text="Preview" />
        <telerik:RadTab Text="Edit" />
        <telerik:RadTab Text="Permissions" />
    </Tabs>
</telerik:RadTabStrip>
<cms:PermissionSet ID="PermissionSet" runat="server" />
