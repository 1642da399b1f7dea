<%@ Control Language="C#" LinePragmas="false" %>
<p><asp:HyperLink ID="BackButton1" runat="server" Text="All wikis" /></p>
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
<div id="divEditFaq" runat="server">A wiki's name is also the name of its home page.</div>
