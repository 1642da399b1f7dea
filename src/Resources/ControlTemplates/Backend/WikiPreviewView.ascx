<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Cms" %>
<p><asp:HyperLink ID="BackButton1" runat="server" Text="All wikis" /></p>
<telerik:RadTabStrip ID="tabStrip" runat="server">
    <Tabs>
        <telerik:RadTab Text="Preview" />
        <telerik:RadTab Text="Edit" />
        <telerik:RadTab Text="Permissions" />
    </Tabs>
</telerik:RadTabStrip>
<div id="divWorkArea" runat="server">
    <p><asp:HyperLink ID="EditCommand1" runat="server" Text="Edit" /></p>
    <dl>
        <dt>Name</dt><dd><asp:Label ID="wikiName" runat="server" /></dd>
        <dt>Description</dt><dd><asp:Label ID="wikiDescription" runat="server" /></dd>
        <dt>Owner</dt><dd><asp:Label ID="wikiOwner" runat="server" /></dd>
        <dt>Created</dt><dd><asp:Label ID="wikiCreated" runat="server" /></dd>
        <dt>Pages</dt><dd><asp:Label ID="wikiContentsCount" runat="server" /></dd>
    </dl>
</div>
<div id="divViewFaq" runat="server">The pages of a wiki are edited on the site.</div>
