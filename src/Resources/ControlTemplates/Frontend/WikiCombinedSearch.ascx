<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="wiki" Namespace="Telerik.Wiki.WebControls.Search" Assembly="Telerik.Wiki" %>
<wiki:WikiSearchBox ID="searchBox" runat="server" />
<wiki:WikiCombinedSearchResult ID="searchResult" runat="server" />
