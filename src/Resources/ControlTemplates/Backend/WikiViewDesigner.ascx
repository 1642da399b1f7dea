<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="design" Namespace="Telerik.Wiki.WebControls.Design" Assembly="Telerik.Wiki" %>
<h2>Wiki view</h2>
<design:WikiDesignerSelector ID="wikiDesignerSelector" runat="server" SelectWikiText="The whole wiki" SelectWikiItemText="One page of the wiki" />
