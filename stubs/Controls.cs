// Stand-in for the UI control suite: plain HTML controls that keep their state across postbacks and
// raise their server events. The diff engine hands its work on to DiffPlex.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DiffPlex;
using DiffPlex.Model;

namespace Telerik.Web.UI
{
    [Flags]
    public enum EditModes { Design = 1, Html = 2, Preview = 4, All = 7 }

    public class EditorTool
    {
        public EditorTool(string name) { Name = name; }
        public string Name { get; set; }
        public string Text { get; set; }
    }

    public class EditorToolGroup
    {
        private readonly List<EditorTool> tools = new List<EditorTool>();
        public string Tag { get; set; }
        public IList<EditorTool> Tools { get { return tools; } }
        public EditorTool FindTool(string name) { return tools.FirstOrDefault(t => t.Name == name); }
    }

    /// <summary>The editor: a text area holding the HTML content.</summary>
    public class RadEditor : WebControl, IPostBackDataHandler
    {
        private readonly List<EditorToolGroup> tools = new List<EditorToolGroup>();

        /// <summary>
        /// This stub renders a plain textarea and only stores EditModes and Tools, which never
        /// change its output; the library's RadEditor renders a rich-text editing area with
        /// toolbars that those properties configure.
        /// </summary>
        public RadEditor() : base(HtmlTextWriterTag.Textarea) { }

        public string Content
        {
            get { return (string)ViewState["Content"] ?? string.Empty; }
            set { ViewState["Content"] = value; }
        }

        public EditModes EditModes { get; set; }

        public IList<EditorToolGroup> Tools { get { return tools; } }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Rows, "12");
            writer.AddAttribute(HtmlTextWriterAttribute.Cols, "80");
            base.AddAttributesToRender(writer);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page != null)
                Page.RegisterRequiresPostBack(this);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.WriteEncodedText(Content);
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[postDataKey];
            if (posted == null || posted == Content)
                return false;
            Content = posted;
            return true;
        }

        public void RaisePostDataChangedEvent() { }
    }

    public class RadTab
    {
        public RadTab() { Visible = true; }
        public string Text { get; set; }
        public string Value { get; set; }
        public string NavigateUrl { get; set; }
        public bool Visible { get; set; }
    }

    /// <summary>The tab strip: a list of links, the selected tab as plain text.</summary>
    [ParseChildren(true), PersistChildren(false)]
    public class RadTabStrip : WebControl
    {
        private readonly List<RadTab> tabs = new List<RadTab>();

        public RadTabStrip() : base(HtmlTextWriterTag.Ul) { }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<RadTab> Tabs { get { return tabs; } }

        public int SelectedIndex { get; set; }

        /// <summary>
        /// AutoPostBack is only stored here: a tab with a NavigateUrl becomes a link and the others
        /// plain text, so clicking never posts back and SelectedIndex never changes from a click,
        /// unlike the library's tab strip, which posts back on a tab click when AutoPostBack is
        /// true.
        /// </summary>
        public bool AutoPostBack { get; set; }

        public RadTab FindTabByValue(string value) { return tabs.FirstOrDefault(t => t.Value == value); }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            for (int i = 0; i < tabs.Count; i++)
            {
                RadTab tab = tabs[i];
                if (!tab.Visible)
                    continue;
                writer.Write(i == SelectedIndex ? "<li class=\"selected\">" : "<li>");
                if (i != SelectedIndex && !string.IsNullOrEmpty(tab.NavigateUrl))
                    writer.Write("<a href=\"{0}\">{1}</a>", HttpUtility.HtmlAttributeEncode(tab.NavigateUrl), HttpUtility.HtmlEncode(tab.Text));
                else
                    writer.WriteEncodedText(tab.Text ?? string.Empty);
                writer.Write("</li>");
            }
        }
    }

    public class RadPageView : Panel
    {
    }

    /// <summary>Shows the selected one of its page views.</summary>
    [ParseChildren(false), PersistChildren(true)]
    public class RadMultiPage : WebControl
    {
        public RadMultiPage() : base(HtmlTextWriterTag.Div) { }

        public int SelectedIndex { get; set; }

        public IList<RadPageView> PageViews { get { return Controls.OfType<RadPageView>().ToList(); } }

        public RadPageView FindPageViewByID(string id) { return PageViews.FirstOrDefault(p => p.ID == id); }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            IList<RadPageView> views = PageViews;
            // Hiding every view but the selected one means only that view is rendered, unlike the
            // library's RadMultiPage, which by default renders all page views and hides the
            // unselected ones on the client.
            for (int i = 0; i < views.Count; i++)
                views[i].Visible = i == SelectedIndex;
        }
    }

    public class RadComboBoxItem
    {
        private readonly StateBag state = new StateBag();

        public RadComboBoxItem() : this(null, null) { }
        public RadComboBoxItem(string text) : this(text, text) { }
        public RadComboBoxItem(string text, string value)
        {
            Text = text;
            Value = value;
            Enabled = true;
            Attributes = new AttributeCollection(state);
        }

        public string Text { get; set; }
        public string Value { get; set; }
        public bool Selected { get; set; }
        public bool Enabled { get; set; }
        public CssStyleCollection Style { get { return Attributes.CssStyle; } }
        public AttributeCollection Attributes { get; private set; }
        public object DataItem { get; set; }
    }

    public class RadComboBoxItemEventArgs : EventArgs
    {
        public RadComboBoxItemEventArgs(RadComboBoxItem item) { Item = item; }
        public RadComboBoxItem Item { get; private set; }
    }

    public delegate void RadComboBoxItemEventHandler(object sender, RadComboBoxItemEventArgs e);

    public class RadComboBoxItemsRequestedEventArgs : EventArgs
    {
        public RadComboBoxItemsRequestedEventArgs(string text, IDictionary context)
        {
            Text = text;
            Context = context;
        }

        public string Text { get; private set; }
        public IDictionary Context { get; private set; }
    }

    public delegate void RadComboBoxItemsRequestedEventHandler(object o, RadComboBoxItemsRequestedEventArgs e);

    /// <summary>
    /// The combo box: a text input with its items as suggestions. Load on demand: a GET of the page
    /// with "comboRequest" set to the box's UniqueID, "text" and "context[key]" values raises
    /// ItemsRequested and answers with the items' texts, one a line.
    /// </summary>
    public class RadComboBox : WebControl, IPostBackDataHandler
    {
        private readonly List<RadComboBoxItem> items = new List<RadComboBoxItem>();

        public RadComboBox() : base(HtmlTextWriterTag.Input) { }

        public List<RadComboBoxItem> Items { get { return items; } }
        /// <summary>
        /// MarkFirstMatch, AllowCustomText and EnableItemCaching are only stored in this stub and
        /// change nothing, whereas the library's combo box uses them to decide how typed text is
        /// matched to items and kept.
        /// </summary>
        public bool MarkFirstMatch { get; set; }
        public bool AllowCustomText { get; set; }
        public bool EnableLoadOnDemand { get; set; }
        public bool EnableItemCaching { get; set; }
        public string DataTextField { get; set; }
        public string DataValueField { get; set; }
        public object DataSource { get; set; }

        public string Text
        {
            get { return (string)ViewState["Text"] ?? string.Empty; }
            set { ViewState["Text"] = value; }
        }

        public int SelectedIndex
        {
            get { return items.FindIndex(i => i.Selected); }
            set
            {
                ClearSelection();
                if (value >= 0 && value < items.Count)
                {
                    items[value].Selected = true;
                    Text = items[value].Text;
                }
            }
        }

        public string SelectedValue
        {
            get
            {
                RadComboBoxItem item = items.FirstOrDefault(i => i.Selected) ?? items.FirstOrDefault(i => i.Text == Text);
                return item == null ? string.Empty : item.Value;
            }
        }

        public event EventHandler TextChanged;
        public event RadComboBoxItemEventHandler ItemDataBound;
        public event RadComboBoxItemsRequestedEventHandler ItemsRequested;

        public RadComboBoxItem FindItemByValue(string value) { return items.FirstOrDefault(i => i.Value == value); }

        public void ClearSelection()
        {
            foreach (RadComboBoxItem item in items)
                item.Selected = false;
        }

        public override void DataBind()
        {
            base.DataBind();
            if (DataSource == null)
                return;
            foreach (object dataItem in (IEnumerable)DataSource)
            {
                RadComboBoxItem item = new RadComboBoxItem(
                    Convert.ToString(DataBinder.Eval(dataItem, DataTextField)),
                    Convert.ToString(DataBinder.Eval(dataItem, DataValueField ?? DataTextField)));
                item.DataItem = dataItem;
                items.Add(item);
                if (ItemDataBound != null)
                    ItemDataBound(this, new RadComboBoxItemEventArgs(item));
            }
        }

        private const string RequestScript = @"function radComboRequest(box, id) {
    var url = location.pathname + location.search + (location.search ? '&' : '?') + 'comboRequest=' + encodeURIComponent(id)
        + '&text=' + encodeURIComponent(box.value) + (box.getAttribute('data-context') ? '&' + box.getAttribute('data-context') : '');
    var xhr = new XMLHttpRequest();
    xhr.onload = function () {
        var list = document.getElementById(box.getAttribute('list'));
        list.innerHTML = '';
        xhr.responseText.split('\n').forEach(function (text) {
            if (text) { var option = document.createElement('option'); option.value = text; list.appendChild(option); }
        });
    };
    xhr.open('GET', url);
    xhr.send();
}";

        /// <summary>Answers a load-on-demand request, once the owner has wired ItemsRequested.</summary>
        private void AnswerItemsRequest()
        {
            HttpRequest request = Context.Request;
            if (EnableLoadOnDemand && request.QueryString["comboRequest"] == UniqueID)
            {
                Hashtable context = new Hashtable();
                foreach (string key in request.QueryString.AllKeys.Where(k => k != null && k.StartsWith("context[")))
                    context[key.Substring(8, key.Length - 9)] = request.QueryString[key];
                items.Clear();
                if (ItemsRequested != null)
                    ItemsRequested(this, new RadComboBoxItemsRequestedEventArgs(request.QueryString["text"] ?? string.Empty, context));
                HttpResponse response = Context.Response;
                response.Clear();
                response.ContentType = "text/plain";
                response.Write(string.Join("\n", items.Select(i => i.Text)));
                response.End();
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            AnswerItemsRequest();
            if (Page != null)
            {
                Page.RegisterRequiresPostBack(this);
                if (EnableLoadOnDemand)
                    Page.ClientScript.RegisterClientScriptBlock(typeof(RadComboBox), "request", RequestScript, true);
            }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (EnableLoadOnDemand)
                writer.AddAttribute("oninput", "radComboRequest(this, '" + UniqueID + "')");
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, Text);
            writer.AddAttribute("list", ClientID + "_items");
            base.AddAttributesToRender(writer);
        }

        public override void RenderEndTag(HtmlTextWriter writer)
        {
            base.RenderEndTag(writer);
            writer.Write("<datalist id=\"{0}_items\">", ClientID);
            foreach (RadComboBoxItem item in items.Where(i => i.Enabled))
                writer.Write("<option value=\"{0}\"></option>", HttpUtility.HtmlAttributeEncode(item.Text));
            writer.Write("</datalist>");
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[postDataKey];
            if (posted == null || posted == Text)
                return false;
            Text = posted;
            ClearSelection();
            RadComboBoxItem match = items.FirstOrDefault(i => i.Text == posted);
            if (match != null)
                match.Selected = true;
            return true;
        }

        public void RaisePostDataChangedEvent()
        {
            if (TextChanged != null)
                TextChanged(this, EventArgs.Empty);
        }
    }

    public enum GridItemType { Header, Item, AlternatingItem, Footer, Pager }

    public class GridItem : Control, INamingContainer
    {
        public GridItem(GridItemType itemType, int itemIndex, object dataItem)
        {
            ItemType = itemType;
            ItemIndex = itemIndex;
            DataItem = dataItem;
        }

        public GridItemType ItemType { get; private set; }
        public int ItemIndex { get; private set; }
        public object DataItem { get; private set; }
    }

    public class GridItemEventArgs : EventArgs
    {
        public GridItemEventArgs(GridItem item) { Item = item; }
        public GridItem Item { get; private set; }
    }

    public class GridCommandEventArgs : CommandEventArgs
    {
        public GridCommandEventArgs(GridItem item, CommandEventArgs e) : base(e) { Item = item; }
        public GridItem Item { get; private set; }
    }

    public class GridTableView
    {
        private readonly List<Hashtable> dataKeyValues = new List<Hashtable>();
        public string[] DataKeyNames { get; set; }
        public IList<Hashtable> DataKeyValues { get { return dataKeyValues; } }
    }

    /// <summary>
    /// The grid: one table row a data item, made from its ItemTemplate, with a pager of links.
    /// Paging goes through the data source's paging arguments.
    /// </summary>
    [ParseChildren(true), PersistChildren(false)]
    public class RadGrid : CompositeDataBoundControl
    {
        private readonly GridTableView masterTableView = new GridTableView();

        public GridTableView MasterTableView { get { return masterTableView; } }

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridItem))]
        public ITemplate ItemTemplate { get; set; }

        public int PageSize
        {
            get { return (int?)ViewState["PageSize"] ?? 10; }
            set { ViewState["PageSize"] = value; }
        }

        private int? lastPageIndex;

        /// <summary>The page shown, from the "page" query string entry (1 for the first), or the last page when that is past it.</summary>
        public int CurrentPageIndex
        {
            // CurrentPageIndex has no setter here and comes only from the request's query string
            // or the last-page fallback, unlike the library's RadGrid, where the current page
            // index can be set from code and changes on a pager postback.
            get { return lastPageIndex ?? (Page == null ? 0 : Telerik.Framework.Web.ControlUtils.PageIndex(Page.Request)); }
        }

        public int PageCount
        {
            get { return (int?)ViewState["PageCount"] ?? 1; }
            private set { ViewState["PageCount"] = value; }
        }

        public event EventHandler<GridItemEventArgs> ItemDataBound;
        public event EventHandler<GridCommandEventArgs> ItemCommand;

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Table; } }

        protected override DataSourceSelectArguments CreateDataSourceSelectArguments()
        {
            DataSourceSelectArguments arguments = new DataSourceSelectArguments(string.Empty, CurrentPageIndex * PageSize, PageSize);
            arguments.RetrieveTotalRowCount = true;
            return arguments;
        }

        protected override int CreateChildControls(IEnumerable dataSource, bool dataBinding)
        {
            if (dataBinding)
            {
                masterTableView.DataKeyValues.Clear();
                int total = SelectArguments.TotalRowCount;
                PageCount = Math.Max(1, (total + PageSize - 1) / PageSize);
                if (CurrentPageIndex >= PageCount)
                {
                    lastPageIndex = PageCount - 1;
                    PerformSelect();
                    return Controls.Count;
                }
            }
            int index = 0;
            foreach (object dataItem in dataSource)
            {
                GridItem item = new GridItem(index % 2 == 0 ? GridItemType.Item : GridItemType.AlternatingItem, index, dataBinding ? dataItem : null);
                if (ItemTemplate != null)
                    ItemTemplate.InstantiateIn(item);
                Controls.Add(item);
                if (dataBinding)
                {
                    Hashtable keys = new Hashtable();
                    foreach (string key in masterTableView.DataKeyNames ?? new string[0])
                        keys[key] = DataBinder.Eval(dataItem, key);
                    masterTableView.DataKeyValues.Add(keys);
                    item.DataBind();
                    if (ItemDataBound != null)
                        ItemDataBound(this, new GridItemEventArgs(item));
                }
                index++;
            }
            return index;
        }

        protected override object SaveViewState()
        {
            return new object[] { base.SaveViewState(), masterTableView.DataKeyValues.ToArray() };
        }

        protected override void LoadViewState(object savedState)
        {
            object[] state = (object[])savedState;
            base.LoadViewState(state[0]);
            masterTableView.DataKeyValues.Clear();
            foreach (Hashtable keys in (Hashtable[])state[1])
                masterTableView.DataKeyValues.Add(keys);
        }

        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            CommandEventArgs command = args as CommandEventArgs;
            GridItem item = Telerik.Framework.Web.ControlUtils.FindParent<GridItem>(source as Control);
            if (command == null || item == null)
                return false;
            if (ItemCommand != null)
                ItemCommand(this, new GridCommandEventArgs(item, command));
            return true;
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            foreach (GridItem item in Controls.OfType<GridItem>())
            {
                writer.Write("<tr><td>");
                item.RenderControl(writer);
                writer.Write("</td></tr>");
            }
            if (PageCount > 1)
            {
                // Each pager entry is a plain link to the page's own URL with a page number, so
                // changing the page is a new GET, not a postback; the library's grid pager posts
                // back and raises PageIndexChanged, which this stub does not have.
                string url = Telerik.Framework.Web.ControlUtils.PagerUrl(Page.Request.RawUrl);
                writer.Write("<tr><td class=\"pager\">");
                for (int i = 0; i < PageCount; i++)
                {
                    if (i == CurrentPageIndex)
                        writer.Write("<span>{0}</span> ", i + 1);
                    else
                        writer.Write("<a href=\"{0}{1}\">{1}</a> ", HttpUtility.HtmlAttributeEncode(url), i + 1);
                }
                writer.Write("</td></tr>");
            }
        }
    }
}

namespace Telerik.Web.UI.Editor.Diff
{
    /// <summary>Word diff of two HTML texts: inserted words in ins, deleted ones in del.</summary>
    public class DiffEngine
    {
        public string GetDiffs(string oldText, string newText)
        {
            DiffResult result = new Differ().CreateDiffs(oldText ?? string.Empty, newText ?? string.Empty, false, false, DiffPlex.Chunkers.WordChunker.Instance);
            string[] oldWords = result.PiecesOld.ToArray(), newWords = result.PiecesNew.ToArray();
            StringBuilder html = new StringBuilder();
            int position = 0;
            foreach (DiffBlock block in result.DiffBlocks)
            {
                for (; position < block.InsertStartB; position++)
                    html.Append(newWords[position]);
                if (block.DeleteCountA > 0)
                    html.Append("<del>").Append(string.Concat(oldWords.Skip(block.DeleteStartA).Take(block.DeleteCountA))).Append("</del>");
                if (block.InsertCountB > 0)
                    html.Append("<ins>").Append(string.Concat(newWords.Skip(block.InsertStartB).Take(block.InsertCountB))).Append("</ins>");
                position = block.InsertStartB + block.InsertCountB;
            }
            for (; position < newWords.Length; position++)
                html.Append(newWords[position]);
            return html.ToString();
        }
    }
}
