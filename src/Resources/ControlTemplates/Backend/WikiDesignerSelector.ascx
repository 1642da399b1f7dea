<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="wiki" Namespace="Telerik.Wiki.WebControls" Assembly="Telerik.Wiki" %>
<wiki:WikiSelector ID="wikiSelector" runat="server" />
<div id="optionList" runat="server">
    <asp:RadioButton ID="selectWiki" runat="server" GroupName="wikiOption" />
    <asp:RadioButton ID="selectWikiItem" runat="server" GroupName="wikiOption" />
</div>
