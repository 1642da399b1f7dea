<%@ Control Language="C#" LinePragmas="false" %>
<h2>Comments</h2>
<asp:GridView ID="commentsGrid" runat="server" AutoGenerateColumns="false">
    <Columns>
        <asp:TemplateField><ItemTemplate><asp:HyperLink ID="edit" runat="server" Text="Edit" /></ItemTemplate></asp:TemplateField>
        <asp:TemplateField><ItemTemplate><asp:LinkButton ID="delete" runat="server" CommandName="DeleteComment" CommandArgument='<%# Eval("ID") %>' Text="Delete" /></ItemTemplate></asp:TemplateField>
        <asp:TemplateField>
            <ItemTemplate>
                <asp:CheckBox ID="select" runat="server" />
                <strong><%# HttpUtility.HtmlEncode(Eval("Author")) %></strong>: <%# HttpUtility.HtmlEncode(Eval("Text")) %>
                (on <asp:Label ID="parentItem" runat="server" />)
                <em id="emHide" runat="server"><%# (bool)Eval("Visible") ? "shown" : "hidden" %></em>
            </ItemTemplate>
        </asp:TemplateField>
    </Columns>
</asp:GridView>
<asp:Button ID="deleteBulk" runat="server" Text="Delete" />
<asp:Button ID="makeVisibleBulk" runat="server" Text="Show" />
<asp:Button ID="hideBulk" runat="server" Text="Hide" />
<asp:Button ID="reportAsSpam" runat="server" Text="Report as spam" />
