// Stand-in for the CMS host: the content module's web controls (content view, categories, tags,
// comments, designers) and the filtering of content views.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms.Engine.ContentViewFiltering;
using Telerik.Cms.Engine.WebControls.Admin;
using Telerik.Cms.Web.UI;
using Telerik.Framework.Web;

namespace Telerik.Cms.Engine.ContentViewFiltering
{
    public interface IFilterableContentControl
    {
        string FilterExpression { get; set; }
    }

    public class ContentFilterStatement
    {
        public ContentFilterStatement(string field, string value)
        {
            Field = field;
            Value = value;
        }

        public string Field { get; private set; }
        public string Value { get; private set; }

        public override string ToString() { return Field + " = " + Value; }
    }

    /// <summary>Adds statements to a control's filter expression, joined by AND.</summary>
    public class ContentFilterBuilder
    {
        private readonly IFilterableContentControl control;

        public ContentFilterBuilder(IFilterableContentControl control) { this.control = control; }

        public void AddFilter(ContentFilterStatement statement)
        {
            control.FilterExpression = string.IsNullOrEmpty(control.FilterExpression) ? statement.ToString() : control.FilterExpression + " AND " + statement;
        }

        /// <summary>The meta search criteria of an expression such as: Wiki = "Team" AND Name = "A".</summary>
        public static IMetaSearchInfo[] Parse(string expression)
        {
            List<IMetaSearchInfo> result = new List<IMetaSearchInfo>();
            foreach (string part in (expression ?? string.Empty).Split(new[] { " AND " }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                if (eq > 0)
                    result.Add(new MetaSearchInfo(MetaValueTypes.String, part.Substring(0, eq).Trim(), part.Substring(eq + 1).Trim().Trim('"'), SearchCondition.Equals));
            }
            return result.ToArray();
        }
    }
}

namespace Telerik.Cms.Engine.WebControls
{
    /// <summary>
    /// Shows content of a provider: a list made from the item list template (its repeater is bound
    /// to CreateDataSource) or one item in the single item template.
    /// </summary>
    public class ContentView : CompositeControl, IFilterableContentControl
    {
        public enum BehaviorModes { AutoDetect, SingleItem, MasterDataSourceItem, ShowSingle }

        public class SingleItemContainer : GenericContainer
        {
            public Control ContentControl { get { return GetControl<Control>("Content", false); } }
            public CssFileLink CssFileLink1 { get { return GetControl<CssFileLink>("CssFileLink1", false); } }
        }

        protected Guid itemId;
        private ContentManager manager;
        private SingleItemContainer singleContainer;
        private Type assemblyInfo;

        public virtual string ProviderName
        {
            get { return (string)ViewState["ProviderName"] ?? ContentManager.Providers.Keys.FirstOrDefault(); }
            set { ViewState["ProviderName"] = value; }
        }

        public ContentManager Manager
        {
            get
            {
                if (manager == null || manager.Provider.Name != ProviderName)
                    manager = new ContentManager(ProviderName);
                return manager;
            }
        }

        public virtual string SingleItemTemplatePath { get { return (string)ViewState["SingleItemTemplatePath"]; } set { ViewState["SingleItemTemplatePath"] = value; } }
        public virtual string SingleItemTemplateName { get { return (string)ViewState["SingleItemTemplateName"]; } set { ViewState["SingleItemTemplateName"] = value; } }
        public virtual string ItemListTemplatePath { get { return (string)ViewState["ItemListTemplatePath"]; } set { ViewState["ItemListTemplatePath"] = value; } }
        public virtual string ItemListTemplateName { get { return (string)ViewState["ItemListTemplateName"]; } set { ViewState["ItemListTemplateName"] = value; } }

        public BehaviorModes BehaviorMode { get { return (BehaviorModes)(ViewState["BehaviorMode"] ?? BehaviorModes.AutoDetect); } set { ViewState["BehaviorMode"] = value; } }
        public string ContentItemKey { get { return (string)ViewState["ContentItemKey"] ?? "CntItem"; } set { ViewState["ContentItemKey"] = value; } }
        public string TagItemKey { get { return (string)ViewState["TagItemKey"] ?? "CntTagID"; } set { ViewState["TagItemKey"] = value; } }
        public string CategoryKey { get { return (string)ViewState["CategoryKey"] ?? "CntCat"; } set { ViewState["CategoryKey"] = value; } }
        public string SingleItemUrl { get { return (string)ViewState["SingleItemUrl"]; } set { ViewState["SingleItemUrl"] = value; } }
        public bool BookmarkEnabled { get; set; }
        public bool AllowComments { get { return (bool)(ViewState["AllowComments"] ?? true); } set { ViewState["AllowComments"] = value; } }
        public int ItemsPerPage { get { return (int)(ViewState["ItemsPerPage"] ?? 10); } set { ViewState["ItemsPerPage"] = value; } }
        public string FilterExpression { get; set; }

        public virtual Type AssemblyInfo
        {
            get { return assemblyInfo ?? GetType(); }
            set { assemblyInfo = value; }
        }

        protected SingleItemContainer SingleContainer { get { return singleContainer; } }

        internal Guid CurrentItemId { get { return itemId; } }

        protected virtual SingleItemContainer CreateSingleItemContainer() { return new SingleItemContainer(); }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            bool single = BehaviorMode == BehaviorModes.SingleItem || (BehaviorMode == BehaviorModes.AutoDetect && itemId != Guid.Empty);
            if (single)
            {
                singleContainer = CreateSingleItemContainer();
                ControlUtils.GetTemplate(SingleItemTemplatePath, SingleItemTemplateName, AssemblyInfo, null, GetType(), ProviderName).InstantiateIn(singleContainer);
                IContent item = itemId == Guid.Empty ? null : Manager.GetContent(itemId);
                if (item != null)
                {
                    Controls.Add(singleContainer);
                    SetSingleItemContent(item);
                }
                return;
            }
            GenericContainer list = new GenericContainer();
            if (string.IsNullOrEmpty(ItemListTemplatePath) && string.IsNullOrEmpty(ItemListTemplateName))
                new DefaultListTemplate().InstantiateIn(list);
            else
                ControlUtils.GetTemplate(ItemListTemplatePath, ItemListTemplateName, AssemblyInfo, null, GetType(), ProviderName).InstantiateIn(list);
            Controls.Add(list);
            Repeater repeater = list.GetControl<Repeater>();
            if (repeater != null)
            {
                repeater.ItemDataBound += (sender, e) =>
                {
                    IContent item = e.Item.DataItem as IContent;
                    if (item != null)
                    {
                        SetItemMetadata(e.Item, item);
                        SetItemContent(e.Item, item);
                    }
                };
                repeater.DataSource = CreateDataSource();
                repeater.DataBind();
            }
            int pages = (SelectContentCount() + GetPageSize() - 1) / GetPageSize();
            if (pages > 1)
            {
                string url = ControlUtils.PagerUrl(Context.Request.RawUrl);
                StringBuilder pager = new StringBuilder("<p class=\"pager\">");
                for (int i = 1; i <= pages; i++)
                    pager.AppendFormat(" <a href=\"{0}{1}\">{1}</a>", HttpUtility.HtmlAttributeEncode(url), i);
                Controls.Add(new LiteralControl(pager.Append("</p>").ToString()));
            }
        }

        /// <summary>A repeater of links to the items, named by their Name field.</summary>
        private class DefaultListTemplate : ITemplate
        {
            private class ItemTemplate : ITemplate
            {
                public void InstantiateIn(Control container)
                {
                    HyperLink link = new HyperLink { ID = "fullContent1" };
                    link.Controls.Add(new Literal { ID = "Name" });
                    container.Controls.Add(new LiteralControl("<li>"));
                    container.Controls.Add(link);
                    container.Controls.Add(new LiteralControl("</li>"));
                }
            }

            public void InstantiateIn(Control container)
            {
                container.Controls.Add(new LiteralControl("<ul>"));
                container.Controls.Add(new Repeater { ID = "contentList", ItemTemplate = new ItemTemplate() });
                container.Controls.Add(new LiteralControl("</ul>"));
            }
        }

        /// <summary>The filter expression's criteria, and the tag whose ID the TagItemKey query string entry holds.</summary>
        private IMetaSearchInfo[] Criteria()
        {
            List<IMetaSearchInfo> criteria = ContentFilterBuilder.Parse(FilterExpression).ToList();
            Guid tagId;
            if (Guid.TryParse(Context.Request.QueryString[TagItemKey], out tagId))
            {
                ITag tag = Manager.GetTag(tagId);
                criteria.Add(new MetaSearchInfo(MetaValueTypes.String, "Tag", tag == null ? string.Empty : tag.TagName, SearchCondition.Equals));
            }
            return criteria.ToArray();
        }

        protected virtual IList CreateDataSource()
        {
            return Manager.GetContent(GetContentStartIndex(), GetPageSize(), "Name ASC", Criteria());
        }

        protected virtual int SelectContentCount()
        {
            return Manager.ContentCount(Criteria());
        }

        protected int GetContentStartIndex()
        {
            return ControlUtils.PageIndex(Context.Request) * GetPageSize();
        }

        protected int GetPageSize() { return ItemsPerPage; }

        /// <summary>Every text control whose ID is a meta field gets that field's value.</summary>
        protected virtual void SetItemMetadata(Control itemContainer, IContent contentItem)
        {
            foreach (string key in Manager.MetaKeys.Keys)
            {
                ITextControl text = FindContentViewControl(key, itemContainer) as ITextControl;
                object value = contentItem.GetMetaData(key);
                if (text != null && value != null)
                    text.Text = HttpUtility.HtmlEncode(value.ToString());
            }
        }

        /// <summary>Fills the "Content" control and points the "fullContent1".."fullContent5" links at the item.</summary>
        protected virtual void SetItemContent(Control itemContainer, IContent contentItem)
        {
            ITextControl text = FindContentViewControl("Content", itemContainer) as ITextControl;
            if (text != null)
                text.Text = Convert.ToString(contentItem.Content);
            string page = string.IsNullOrEmpty(SingleItemUrl) ? SiteMap.CurrentNode.Url : ResolveUrl(SingleItemUrl);
            for (int i = 1; i < 6; i++)
            {
                HyperLink link = FindContentViewControl("fullContent" + i, itemContainer) as HyperLink;
                if (link != null)
                    link.NavigateUrl = page.Replace(".aspx", string.Empty) + Manager.Provider.GetContentUrl(contentItem);
            }
        }

        protected virtual void SetSingleItemContent(IContent item)
        {
            SetItemMetadata(singleContainer, item);
        }

        protected void SetItemCategory(HyperLink link, IContent item)
        {
            string category = item.GetMetaData("Category") as string;
            link.Text = HttpUtility.HtmlEncode(category);
            link.Visible = !string.IsNullOrEmpty(category);
        }

        protected Control FindContentViewControl(string id, Control container)
        {
            return container.ID == id ? container : GenericContainer.Find<Control>(container, id);
        }
    }

    /// <summary>
    /// Lists the comments of the item that the content view around it shows (the repeater
    /// "commentsRepeater") and adds new ones ("authorTxt", "commentTxt", "submitComment"). Under
    /// moderation a new comment stays hidden until it is made visible in the back end.
    /// </summary>
    public class CommentsList : SimpleControl
    {
        public CommentsList()
        {
            Moderation = true;
        }

        public bool Moderation { get; set; }

        protected virtual TextBox AuthorText
        {
            get { return Container.GetControl<TextBox>("authorTxt", true); }
        }

        protected virtual ITextControl CommentText
        {
            get { return Container.GetControl<ITextControl>("commentTxt", true); }
        }

        private ContentView View
        {
            get { return ControlUtils.FindParent<ContentView>(Parent); }
        }

        protected override void InitializeControls(Control controlContainer)
        {
            base.InitializeControls(controlContainer);
            Container.GetControl<IButtonControl>("submitComment", true).Click += (sender, e) =>
            {
                if (string.IsNullOrEmpty(CommentText.Text) || View.CurrentItemId == Guid.Empty)
                    return;
                Comment comment = View.Manager.Provider.CreateComment(View.CurrentItemId);
                comment.Author = AuthorText.Text;
                comment.Text = CommentText.Text;
                comment.Visible = !Moderation;
                View.Manager.Provider.SaveComment(comment);
                CommentText.Text = string.Empty;
            };
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Repeater list = Container.GetControl<Repeater>("commentsRepeater", true);
            list.DataSource = View.Manager.Provider.GetComments(View.CurrentItemId).Where(c => c.Visible);
            list.DataBind();
        }
    }
}

namespace Telerik.Cms.Engine.WebControls.Admin
{
    public interface IGenericContentHost
    {
        ContentManager Manager { get; }
    }

    /// <summary>The category of a content item, picked from the provider's categories.</summary>
    public class ContentCategoriesField : SimpleControl
    {
        private DropDownList list;

        public string ProviderName { get; set; }
        public Guid ContentId { get; set; }

        public string Text
        {
            get { EnsureChildControls(); return list.SelectedValue; }
            set { EnsureChildControls(); list.SelectedValue = value; }
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            ContentManager manager = new ContentManager(ProviderName ?? ContentManager.Providers.Keys.First());
            list = new DropDownList { ID = "categories" };
            list.Items.Add(new ListItem(string.Empty, string.Empty));
            foreach (ICategory category in manager.GetCategories())
                list.Items.Add(new ListItem(category.CategoryName, category.CategoryName));
            IContent item = ContentId == Guid.Empty ? null : manager.GetContent(ContentId);
            string current = item == null ? null : item.GetMetaData("Category") as string;
            if (current != null && list.Items.FindByValue(current) != null)
                list.SelectedValue = current;
            Controls.Add(list);
        }
    }

    public interface IContentTagEditor
    {
        event ContentTagEditor.ChangedEventHandler Changed;
        string ProviderName { get; set; }
        Guid ContentId { get; set; }
    }

    /// <summary>The tags of a content item as a comma separated text.</summary>
    public class ContentTagEditor : CompositeControl, IContentTagEditor
    {
        public class TagEditorChangedEventArgs : EventArgs
        {
            public List<string> selectedTags;
        }

        public delegate void ChangedEventHandler(object sender, TagEditorChangedEventArgs e);

        private TextBox text;

        public event ChangedEventHandler Changed;
        public string ProviderName { get; set; }
        public Guid ContentId { get; set; }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            text = new TextBox { ID = "tags" };
            text.TextChanged += (sender, e) =>
            {
                if (Changed != null)
                    Changed(this, new TagEditorChangedEventArgs { selectedTags = text.Text.Split(',').Select(t => t.Trim()).Where(t => t.Length > 0).ToList() });
            };
            Controls.Add(text);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (ContentId != Guid.Empty && ProviderName != null)
                text.Text = string.Join(", ", new ContentManager(ProviderName).GetTags(ContentId).Select(t => t.TagName));
        }
    }

    /// <summary>Lists the provider's categories in the template's repeater.</summary>
    public class CategoriesView<THost> : ViewModeControl<THost> where THost : Control, IGenericContentHost
    {
        protected override void InitializeControls(Control viewContainer)
        {
            base.InitializeControls(viewContainer);
            Repeater list = Container.GetControl<Repeater>();
            list.DataSource = Host.Manager.GetCategories();
            list.DataBind();
        }

        protected virtual void RedirectOnOpenContent(string filterExpr) { }
    }

    /// <summary>Lists the provider's tags in the template's repeater.</summary>
    public class TagsView<THost> : ViewModeControl<THost> where THost : Control, IGenericContentHost
    {
        protected override void InitializeControls(Control viewContainer)
        {
            base.InitializeControls(viewContainer);
            Repeater list = Container.GetControl<Repeater>();
            list.DataSource = Host.Manager.GetTags(null, null, false);
            list.DataBind();
        }

        protected virtual void RedirectOnOpenContent(string filterExpr) { }
        protected virtual void OpenContent(Guid tagId) { }
    }

    public class CommentsView<THost> : ViewModeControl<THost>, IGenericContentHost where THost : Control, IGenericContentHost
    {
        public ContentManager Manager { get { return Host.Manager; } }
    }

    /// <summary>
    /// Every comment of the provider in the grid "commentsGrid" (data key "ID"), with an edit link
    /// ("edit"), a delete button ("delete") and a "select" check box a row; the bulk buttons
    /// delete, show, hide or report as spam (which deletes) the selected comments.
    /// </summary>
    public class CommentsList<THost> : ViewModeControl<THost> where THost : Control, IGenericContentHost
    {
        protected GridView CommentsGrid { get { return Container.GetControl<GridView>("commentsGrid", true); } }
        protected Control DeleteBulk { get { return Container.GetControl<Control>("deleteBulk", true); } }
        protected Control MakeVisibleBulk { get { return Container.GetControl<Control>("makeVisibleBulk", true); } }
        protected Control HideBulk { get { return Container.GetControl<Control>("hideBulk", true); } }
        protected Control ReportAsSpam { get { return Container.GetControl<Control>("reportAsSpam", true); } }
        protected virtual string GetEditCommentCommand(string commentId) { return null; }

        private ContentProviderBase Provider { get { return Host.Manager.Provider; } }

        protected override void InitializeControls(Control viewContainer)
        {
            base.InitializeControls(viewContainer);
            CommentsGrid.DataKeyNames = new[] { "ID" };
            CommentsGrid.RowDataBound += (sender, e) =>
            {
                HyperLink edit = e.Row.FindControl("edit") as HyperLink;
                if (edit != null)
                    edit.NavigateUrl = GetEditCommentCommand(DataBinder.Eval(e.Row.DataItem, "ID").ToString());
            };
            CommentsGrid.RowCommand += (sender, e) =>
            {
                if (e.CommandName == "DeleteComment")
                    Provider.DeleteComment(new Guid((string)e.CommandArgument));
            };
            ((IButtonControl)DeleteBulk).Click += (sender, e) => ForSelected(c => Provider.DeleteComment(c.ID));
            ((IButtonControl)ReportAsSpam).Click += (sender, e) => ForSelected(c => Provider.DeleteComment(c.ID));
            ((IButtonControl)MakeVisibleBulk).Click += (sender, e) => ForSelected(c => c.Visible = true);
            ((IButtonControl)HideBulk).Click += (sender, e) => ForSelected(c => c.Visible = false);
        }

        private void ForSelected(Action<Comment> action)
        {
            foreach (GridViewRow row in CommentsGrid.Rows)
            {
                CheckBox select = row.FindControl("select") as CheckBox;
                Comment comment = (Comment)Provider.GetComment((Guid)CommentsGrid.DataKeys[row.RowIndex].Value);
                if (select != null && select.Checked && comment != null)
                    action(comment);
            }
        }

        /// <summary>Bound after the postback's events, so the grid shows what they did.</summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            CommentsGrid.DataSource = Provider.GetComments();
            CommentsGrid.DataBind();
        }
    }

    /// <summary>Edits the comment in "Param": its author, text and visibility.</summary>
    public class CommentsEdit<THost> : ViewModeControl<THost> where THost : Control, IGenericContentHost
    {
        protected HyperLink ParentLink { get { return Container.GetControl<HyperLink>("parentLink", true); } }
        protected virtual string GetCancelCommand() { return null; }
        protected virtual void RedirectOnSave(string message) { }

        protected override void InitializeControls(Control viewContainer)
        {
            base.InitializeControls(viewContainer);
            Comment comment = (Comment)Host.Manager.GetComment(ParentId);
            TextBox author = Container.GetControl<TextBox>("author", true);
            TextBox text = Container.GetControl<TextBox>("text", true);
            CheckBox visible = Container.GetControl<CheckBox>("visible", true);
            if (!Page.IsPostBack)
            {
                author.Text = comment.Author;
                text.Text = comment.Text;
                visible.Checked = comment.Visible;
            }
            IContent parent = comment.Parent;
            ParentLink.Text = parent == null ? null : HttpUtility.HtmlEncode(parent.GetMetaData(Host.Manager.Provider.DefaultMetaField));
            Container.GetControl<IButtonControl>("save", true).Click += (sender, e) =>
            {
                comment.Author = author.Text;
                comment.Text = text.Text;
                comment.Visible = visible.Checked;
                RedirectOnSave("The comment has been saved.");
            };
            Container.GetControl<IButtonControl>("cancel", true).Click += (sender, e) => Context.Response.Redirect(GetCancelCommand());
        }
    }

    public class CommentsPreview<THost> : ViewModeControl<THost> where THost : Control, IGenericContentHost
    {
    }
}

namespace Telerik.Cms.Engine.WebControls.Design
{
    /// <summary>The designer of a content view: its template, shown for the component being edited.</summary>
    public class ContentViewDesignerBase : CompositeControl
    {
        public object Component { get; set; }

        public virtual string DesignerTemplateName { get { return null; } }

        public virtual string DesignerTemplatePath { get; set; }

        public GenericContainer ItemContainer { get; private set; }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            ItemContainer = new GenericContainer();
            ControlUtils.GetTemplate(DesignerTemplatePath, DesignerTemplateName, GetType(), null, GetType(), null).InstantiateIn(ItemContainer);
            Controls.Add(ItemContainer);
        }
    }
}
