<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Cms" %>
<div id="wikiListCnt" runat="server">
    <asp:Label ID="wikiListLbl" runat="server" AssociatedControlID="wikiList" Text="Wiki" />
    <telerik:RadComboBox ID="wikiList" runat="server" onchange="checkWiki()" />
</div>
<div id="pagesListCnt" runat="server">
    <div id="pageTxtCnt" runat="server">
        <asp:Label ID="pageTxtLbl" runat="server" AssociatedControlID="pageTxt" Text="Page" />
        <asp:TextBox ID="pageTxt" runat="server" />
    </div>
    <div id="pageBoxCnt" runat="server">
        <asp:Label ID="pagesListLbl" runat="server" AssociatedControlID="pagesList" Text="Page" />
        <telerik:RadComboBox ID="pagesList" runat="server" />
        <asp:Label ID="pageName" runat="server" />
    </div>
</div>
<script type="text/javascript">
    // The wiki chosen: the page suggestions are asked for its pages.
    function checkWiki() {
        var wiki = document.getElementById('<%= ((Telerik.Wiki.WebControls.WikiSelector)Parent.Parent).WikiListClientID %>');
        var pages = document.getElementById('<%= ((Telerik.Wiki.WebControls.WikiSelector)Parent.Parent).PagesListClientID %>');
        pages.setAttribute('data-context', 'context[wikiName]=' + encodeURIComponent(wiki.value));
        return wiki.value;
    }
    function setWikiPage(wikiName) {
        document.getElementById('<%= ((Telerik.Wiki.WebControls.WikiSelector)Parent.Parent).PagesListContainerClientID %>').style.display = wikiName ? '' : 'none';
    }
</script>
