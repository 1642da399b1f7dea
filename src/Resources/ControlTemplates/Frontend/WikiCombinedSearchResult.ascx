<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="cms" Namespace="Telerik.Cms.Engine.WebControls" Assembly="Telerik.Cms" %>
<%@ Register TagPrefix="search" Namespace="Telerik.Search.WebControls" Assembly="Telerik.Cms" %>
<%@ Register TagPrefix="wiki" Namespace="Telerik.Wiki.WebControls.Search" Assembly="Telerik.Wiki" %>
<asp:MultiView ID="resultTypes" runat="server">
    <asp:View ID="tagResults" runat="server">
        <p><asp:Label ID="ContentViewResultStats" runat="server" /></p>
        <cms:ContentView ID="contentViewResult" runat="server" />
    </asp:View>
    <asp:View ID="keywordResults" runat="server">
        <search:SearchResult ID="commonSearchResult" runat="server" />
    </asp:View>
    <asp:View ID="filterResults" runat="server">
        <wiki:WikiSearchResult ID="wikiSearchResult" runat="server" />
    </asp:View>
</asp:MultiView>
