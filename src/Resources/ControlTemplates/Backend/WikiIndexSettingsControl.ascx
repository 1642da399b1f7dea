<%@ Control Language="C#" LinePragmas="false" %>
<ul class="indexSettings">
    <li id="providerNameLi" runat="server">
        <asp:Label ID="wikiProviderLbl" runat="server" AssociatedControlID="wikiProvider" Text="Wiki provider" />
        <asp:DropDownList ID="wikiProvider" runat="server" />
    </li>
    <li>
        <asp:Label ID="singleWikiUrlLbl" runat="server" AssociatedControlID="singleWikiUrl" Text="Page that shows the wiki pages" />
        <asp:TextBox ID="singleWikiUrl" runat="server" />
        <asp:Button ID="selectSingleWikiUrl" runat="server" Text="Select a page" />
    </li>
</ul>
