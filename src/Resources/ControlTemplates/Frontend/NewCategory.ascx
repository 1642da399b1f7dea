<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Cms" %>
<%@ Register TagPrefix="cms" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<asp:HiddenField ID="panelShown" runat="server" />
<asp:Panel ID="showNewCategoryPanel" runat="server">
    <a href="#" onclick="var p=this.parentNode;p.previousElementSibling.value='True';p.nextElementSibling.style.display='';p.style.display='none';return false;">Add a category</a>
</asp:Panel>
<asp:Panel ID="newCategoryPanel" runat="server">
    <cms:MessageControl ID="message1" runat="server" />
    <asp:Label ID="categoryNameLbl" runat="server" AssociatedControlID="categoryName" Text="New category" />
    <asp:TextBox ID="categoryName" runat="server" />
    <asp:Label ID="parentLbl" runat="server" AssociatedControlID="parentCategoriesList" Text="Parent" />
    <telerik:RadComboBox ID="parentCategoriesList" runat="server" />
    <asp:Button ID="addCategory" runat="server" Text="Add category" />
</asp:Panel>
