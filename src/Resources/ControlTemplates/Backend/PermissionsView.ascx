<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="cms" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<h2>Permissions of all wikis</h2>
<cms:MessageControl ID="message" runat="server" />
<cms:PermissionSet ID="PermissionSet1" runat="server" />
