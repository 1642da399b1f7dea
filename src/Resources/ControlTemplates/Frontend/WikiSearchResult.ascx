<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="cms" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<cms:CssFileLink ID="CssFileLink1" runat="server" />
<p><asp:Label ID="ResultsStats" runat="server" /></p>
<asp:Repeater ID="rptResults" runat="server">
    <HeaderTemplate><ul class="wikiResults"></HeaderTemplate>
    <ItemTemplate><li><asp:HyperLink ID="contentUrl" runat="server" /></li></ItemTemplate>
    <FooterTemplate></ul></FooterTemplate>
</asp:Repeater>
<cms:Pager ID="pager1" runat="server" />
