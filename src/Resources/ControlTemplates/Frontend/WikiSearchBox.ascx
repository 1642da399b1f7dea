<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Cms" %>
<%@ Register TagPrefix="cms" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<cms:CssFileLink ID="CssFileLink1" runat="server" />
<div class="wikiSearchBox">
    <asp:Label ID="searchFieldLabel" runat="server" AssociatedControlID="searchField" Text="Search in" />
    <asp:DropDownList ID="searchField" runat="server" onchange="wikiSearchField(this)">
        <asp:ListItem Value="Keyword" Text="Keyword" />
        <asp:ListItem Value="Tag" Text="Tag" />
        <asp:ListItem Value="Category" Text="Category" />
        <asp:ListItem Value="Wiki" Text="Wiki" />
        <asp:ListItem Value="Name" Text="Name" />
    </asp:DropDownList>
    <asp:TextBox ID="searchWords" runat="server" />
    <telerik:RadComboBox ID="searchWordsList" runat="server" />
    <asp:Button ID="searchButton" runat="server" Text="Search" />
    <asp:Literal ID="FilterExpressionField" runat="server" />
</div>
<asp:PlaceHolder ID="jsContainer" runat="server">
<script type="text/javascript">
    // Shows the suggestion box for Tag, Category and Wiki, the text box for the other fields.
    function wikiSearchField(list) {
        var box = list.parentNode, suggest = /^(Tag|Category|Wiki)$/.test(list.value);
        var inputs = box.getElementsByTagName('input');
        for (var i = 0; i < inputs.length; i++) {
            if (inputs[i].type != 'text') continue;
            var isCombo = inputs[i].hasAttribute('list');
            inputs[i].style.display = isCombo == suggest ? '' : 'none';
            if (isCombo) inputs[i].setAttribute('data-context', 'context[searchField]=' + encodeURIComponent(list.value));
        }
    }
</script>
</asp:PlaceHolder>
