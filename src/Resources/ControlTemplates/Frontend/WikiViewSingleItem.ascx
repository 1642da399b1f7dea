<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Cms" %>
<%@ Register TagPrefix="cms" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<%@ Register TagPrefix="cms" Namespace="Telerik.Cms.Engine.WebControls.Admin" Assembly="Telerik.Cms" %>
<%@ Register TagPrefix="wiki" Namespace="Telerik.Wiki.WebControls" Assembly="Telerik.Wiki" %>
<%@ Register TagPrefix="wiki" Namespace="Telerik.Wiki.WebControls.Search" Assembly="Telerik.Wiki" %>
<cms:CssFileLink ID="CssFileLink1" runat="server" />
<cms:CssFileLink ID="CssFileLink2" runat="server" />
<asp:HiddenField ID="wikiQueryString" runat="server" />
<telerik:RadTabStrip ID="wikiTabs" runat="server">
    <Tabs>
        <telerik:RadTab Text="Page" Value="Content" />
        <telerik:RadTab Text="Edit" Value="Edit" />
        <telerik:RadTab Text="Comments" Value="Comments" />
        <telerik:RadTab Text="History" Value="History" />
        <telerik:RadTab Text="Search" Value="Search" />
    </Tabs>
</telerik:RadTabStrip>
<telerik:RadMultiPage ID="wikiPages" runat="server">
    <telerik:RadPageView ID="wikiContent" runat="server">
        <asp:PlaceHolder ID="plhName" runat="server"><h1><asp:Literal ID="Name1" runat="server" /></h1></asp:PlaceHolder>
        <div class="content"><asp:Literal ID="Content" runat="server" /></div>
        <asp:Panel ID="emptyContent" runat="server">This page does not exist yet. Open the Edit tab to create it.</asp:Panel>
        <p>Category: <asp:HyperLink ID="Category2" runat="server" /></p>
    </telerik:RadPageView>
    <telerik:RadPageView ID="wikiEdit" runat="server">
        <h1><asp:Literal ID="editActionText" runat="server" /> <asp:Literal ID="Name2" runat="server" /></h1>
        <asp:Panel ID="editContainer" runat="server">
            <telerik:RadEditor ID="Editor" runat="server" />
            <p><asp:CheckBox ID="DisplayName" runat="server" Text="Show the page name" /></p>
            <p>Category: <wiki:NewContentCategoriesField ID="Category" runat="server" /></p>
            <wiki:NewCategory ID="addNewCategory" runat="server" />
            <p>Tags: <cms:ContentTagEditor ID="tagsControl" runat="server" /></p>
            <asp:Button ID="saveEditContent" runat="server" Text="Save" />
            <asp:Button ID="deleteWiki" runat="server" Text="Delete this page" />
        </asp:Panel>
        <asp:Panel ID="editContainerNoPerm" runat="server" Visible="false">You do not have enough rights to edit this page.</asp:Panel>
    </telerik:RadPageView>
    <telerik:RadPageView ID="wikiComments" runat="server">
        <h1><asp:Literal ID="Name3" runat="server" /></h1>
        <wiki:WikiCommentsList ID="commentsList" runat="server" />
    </telerik:RadPageView>
    <telerik:RadPageView ID="wikiHistory" runat="server">
        <h1><asp:Literal ID="Name4" runat="server" /></h1>
        <asp:Panel ID="historyContainer" runat="server">
            <wiki:CompareVersionList ID="versionListControl" runat="server">
                <LayoutTemplate>
                    <cms:CssFileLink ID="CssFileLink1" runat="server" />
                    <asp:GridView ID="versions" runat="server" AutoGenerateColumns="false" ShowFooter="true">
                        <Columns>
                            <asp:BoundField DataField="Version" HeaderText="Version" />
                            <asp:BoundField DataField="DateCreated" HeaderText="Saved" />
                            <asp:BoundField DataField="Author" HeaderText="By" />
                            <asp:TemplateField HeaderText="Compare">
                                <ItemTemplate><asp:CheckBox ID="compareVersion" runat="server" /></ItemTemplate>
                                <FooterTemplate><asp:Button ID="compare" runat="server" CommandName="Compare" Text="Compare" /></FooterTemplate>
                            </asp:TemplateField>
                            <asp:TemplateField>
                                <ItemTemplate><asp:LinkButton ID="rollback" runat="server" CommandName="Rollback" CommandArgument='<%# Eval("Version") %>' Text="Roll back to this version" /></ItemTemplate>
                            </asp:TemplateField>
                        </Columns>
                    </asp:GridView>
                    <p><asp:Label ID="versionsCompared" runat="server" /></p>
                    <asp:Panel ID="diffContainer" runat="server" CssClass="diff"><asp:Literal ID="diffContent" runat="server" /></asp:Panel>
                </LayoutTemplate>
            </wiki:CompareVersionList>
        </asp:Panel>
        <asp:Panel ID="historyContainerNoPerm" runat="server" Visible="false">You do not have enough rights to see the history of this page.</asp:Panel>
    </telerik:RadPageView>
    <telerik:RadPageView ID="wikiSearch" runat="server">
        <h1><asp:Literal ID="Name5" runat="server" /></h1>
        <wiki:WikiCombinedSearch ID="combinedSearch" runat="server" />
    </telerik:RadPageView>
</telerik:RadMultiPage>
