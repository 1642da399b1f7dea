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
    <p>
        <asp:Label ID="nameLbl" runat="server" AssociatedControlID="Name" Text="Name" />
        <asp:TextBox ID="Name" runat="server" />
        <asp:RequiredFieldValidator ID="nameRequired" runat="server" ControlToValidate="Name" Display="Dynamic" Text="Enter a name." />
        <asp:CustomValidator ID="nameValidator" runat="server" ControlToValidate="Name" Display="Dynamic" Text="A wiki with this name already exists." />
    </p>
    <p>
        <asp:Label ID="descriptionLbl" runat="server" AssociatedControlID="Description" Text="Description" />
        <asp:TextBox ID="Description" runat="server" TextMode="MultiLine" />
    </p>
    <asp:Button ID="SaveButton1" runat="server" Text="Save" />
    <asp:LinkButton ID="CancelButton1" runat="server" Text="Cancel" CausesValidation="false" />
</div>
<div id="divEditFaq" runat="server">Renaming a wiki moves all its pages to the new name; each page, the home page too, keeps its own name.</div>
