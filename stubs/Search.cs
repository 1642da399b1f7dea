// Stand-in for the CMS host: versioning of content and the search index services, in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms.Engine;
using Telerik.Cms.Web.UI;
using Telerik.Framework.Search;

namespace Telerik.Versioning
{
    public interface IVersionData
    {
        string Key { get; }
        object Data { get; }
        bool HasDynamicLinks { get; }
    }

    public class VersionData : IVersionData
    {
        public string Key { get; set; }
        public object Data { get; set; }
        public bool HasDynamicLinks { get { return false; } }
    }

    /// <summary>One saved version of an item: its content (key "Content") and meta fields.</summary>
    public class VersionItem
    {
        public int Version { get; set; }
        public DateTime DateCreated { get; set; }
        public string Author { get; set; }
        public IVersionData[] Data { get; set; }
    }

    /// <summary>The versions that the content provider of this name keeps of each save.</summary>
    public class VersionManager
    {
        private readonly ContentProviderBase provider;

        public VersionManager(string providerName)
        {
            provider = ContentManager.Providers[providerName];
        }

        public IList<VersionItem> GetItems(Guid itemId)
        {
            return provider.GetVersions(itemId).Select((content, i) => new VersionItem
            {
                Version = i + 1,
                DateCreated = content.DateModified,
                Author = ((IOwnership)content).Owner,
                Data = new IVersionData[] { new VersionData { Key = "Content", Data = content.Content } }
            }).ToList();
        }

        public VersionItem GetItem(Guid itemId, CultureInfo culture, int version)
        {
            return GetItems(itemId)[version - 1];
        }

        public void Rollback(Guid itemId, int version)
        {
            provider.Rollback(itemId, version);
        }
    }
}

namespace Telerik.Versioning.WebControls
{
    public class RollbackEventArgs : EventArgs
    {
        public RollbackEventArgs(Guid itemId, int version)
        {
            ItemID = itemId;
            Version = version;
        }

        public Guid ItemID { get; private set; }
        public int Version { get; private set; }
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// The versions of an item in the GridView of its layout template (data key "Version"); a
    /// row's "rollback" button, shown when AllowRollback, restores that version.
    /// </summary>
    [ParseChildren(true), PersistChildren(false)]
    public class VersionList : CompositeControl
    {
        public Guid ItemId { get; set; }
        public string ProviderName { get; set; }
        public string PreviewUrl { get; set; }
        public bool AllowRollback { get; set; }
        public CultureInfo Culture { get; set; }
        public event EventHandler<RollbackEventArgs> BeforeRollback;
        public event EventHandler<RollbackEventArgs> AfterRollback;

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GenericContainer))]
        public ITemplate LayoutTemplate { get; set; }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            if (ItemId == Guid.Empty || LayoutTemplate == null)
                return;
            GenericContainer container = new GenericContainer();
            LayoutTemplate.InstantiateIn(container);
            Controls.Add(container);
            GridView grid = container.GetControl<GridView>();
            grid.DataKeyNames = new[] { "Version" };
            grid.DataSource = new VersionManager(ProviderName).GetItems(ItemId);
            grid.DataBind();
            foreach (GridViewRow row in grid.Rows)
            {
                Control rollback = row.FindControl("rollback");
                if (rollback != null)
                    rollback.Visible = AllowRollback;
            }
            grid.RowCommand += Grid_RowCommand;
        }

        private void Grid_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            if (e.CommandName != "Rollback" || !AllowRollback)
                return;
            RollbackEventArgs args = new RollbackEventArgs(ItemId, int.Parse((string)e.CommandArgument));
            if (BeforeRollback != null)
                BeforeRollback(this, args);
            if (args.Cancel)
                return;
            new VersionManager(ProviderName).Rollback(ItemId, args.Version);
            if (AfterRollback != null)
                AfterRollback(this, args);
        }
    }
}

namespace Telerik.Framework.Search
{
    public interface IServiceClientInfo
    {
        string Name { get; }
    }

    public class IndexingServiceClientInfo : IServiceClientInfo
    {
        public IndexingServiceClientInfo(string name, Type providerType, string settingsControlType, string viewControlType, string title)
        {
            Name = name;
            ProviderType = providerType;
            SettingsControlType = settingsControlType;
            ViewControlType = viewControlType;
            Title = title;
        }

        public string Name { get; private set; }
        public Type ProviderType { get; private set; }
        public string SettingsControlType { get; private set; }
        public string ViewControlType { get; private set; }
        public string Title { get; private set; }
    }

    public interface IIndexingSupportModule
    {
        IServiceClientInfo[] GetSeviceClients();
    }

    public interface ISettingsControl
    {
        void InitSettings(IDictionary<string, string> settings);
        IDictionary<string, string> GetSettings();
    }

    public interface ISearchViewControl
    {
        void InitializeSettings(IDictionary<string, string> settings);
    }

    public interface IIndexerInfo
    {
        string Path { get; }
        string Url { get; }
        string Content { get; }
        string MetaData { get; }
    }
}

namespace Telerik.Cms.Search
{
    /// <summary>The text of one content item for the index.</summary>
    public class ContentIndexerInfo : IIndexerInfo
    {
        protected IContent content;
        private readonly string[] metaFields;

        public ContentIndexerInfo(string path, IContent content, string[] metaFields, CultureInfo culture)
        {
            this.Path = path;
            this.content = content;
            this.metaFields = metaFields ?? new string[0];
        }

        public string Path { get; private set; }
        public string Url { get; set; }
        public string Content { get { return Convert.ToString(content.Content); } }
        public string MetaData { get { return GetMetaData(); } }

        protected virtual string GetMetaData()
        {
            return string.Concat(metaFields.Select(f => string.Format("<{0}>{1}</{0}>", f, content.GetMetaData(f))));
        }
    }

    /// <summary>Indexes the content of a provider for an index catalogue.</summary>
    public abstract class ContentIndexProvider
    {
        public abstract string Name { get; }
        public abstract string Description { get; }
        public virtual string FilterExpression { get { return string.Empty; } }
        public string[] MetaFields { get; protected set; }

        protected abstract string GetDefaultContentProvider();

        public virtual void Initialize(IDictionary<string, string> settings)
        {
            MetaFields = new string[0];
        }

        protected virtual string GetItemUrl(IContent contentItem, string singleItemUrl, CultureInfo culture)
        {
            return singleItemUrl + new ContentManager(GetDefaultContentProvider()).Provider.GetContentUrl(contentItem);
        }

        protected virtual IIndexerInfo GetIndexerInfo(string path, IContent content, CultureInfo culture)
        {
            return new ContentIndexerInfo(path, content, MetaFields, culture);
        }

        /// <summary>What the index gets of each item of the provider: its text and its URL.</summary>
        public IList<IIndexerInfo> GetItems()
        {
            ContentManager manager = new ContentManager(GetDefaultContentProvider());
            List<IIndexerInfo> items = new List<IIndexerInfo>();
            foreach (IContent content in manager.GetContent(new IMetaSearchInfo[0]))
            {
                string url = GetItemUrl(content, null, CultureInfo.CurrentCulture);
                IIndexerInfo info = GetIndexerInfo(url, content, CultureInfo.CurrentCulture);
                if (info is ContentIndexerInfo)
                    ((ContentIndexerInfo)info).Url = url;
                items.Add(info);
            }
            return items;
        }
    }
}

namespace Telerik.Search
{
    /// <summary>An index: its settings and what its provider gave when it was last built.</summary>
    public class IndexCatalogue
    {
        public string Name { get; set; }
        public IndexingServiceClientInfo Client { get; set; }
        public IDictionary<string, string> Settings { get; set; }
        public IList<IIndexerInfo> Items { get; set; }

        /// <summary>Hits for a word: items whose text or title holds it as a word.</summary>
        public IEnumerable<IIndexerInfo> Search(string query)
        {
            Regex word = new Regex("\\b" + Regex.Escape(query.Trim()) + "\\b", RegexOptions.IgnoreCase);
            return (Items ?? new IIndexerInfo[0]).Where(i => word.IsMatch(Regex.Replace(i.Content + " " + i.MetaData, "<[^>]+>", " ")));
        }

        public static string TitleOf(IIndexerInfo item)
        {
            Match title = Regex.Match(item.MetaData ?? string.Empty, "<Title>(.*?)</Title>");
            return title.Success ? title.Groups[1].Value : item.Url;
        }
    }

    /// <summary>
    /// The host's indexing service: the clients that modules register, and the index catalogues
    /// made with their settings, kept in memory.
    /// </summary>
    public static class IndexingService
    {
        private static readonly Dictionary<string, IndexCatalogue> catalogues = new Dictionary<string, IndexCatalogue>(StringComparer.OrdinalIgnoreCase);

        public static IEnumerable<IndexCatalogue> Catalogues
        {
            get { lock (catalogues) return catalogues.Values.OrderBy(c => c.Name).ToList(); }
        }

        public static IndexCatalogue GetCatalogue(string name)
        {
            IndexCatalogue catalogue;
            lock (catalogues)
                return name != null && catalogues.TryGetValue(name, out catalogue) ? catalogue : null;
        }

        private static Telerik.Cms.Search.ContentIndexProvider CreateProvider(IndexCatalogue catalogue)
        {
            var provider = (Telerik.Cms.Search.ContentIndexProvider)Activator.CreateInstance(catalogue.Client.ProviderType);
            provider.Initialize(catalogue.Settings);
            return provider;
        }

        /// <summary>Adds an index; its provider must take the settings, or it is refused.</summary>
        public static void CreateCatalogue(string name, IndexingServiceClientInfo client, IDictionary<string, string> settings)
        {
            IndexCatalogue catalogue = new IndexCatalogue { Name = name, Client = client, Settings = settings };
            CreateProvider(catalogue);
            lock (catalogues)
                catalogues[name] = catalogue;
        }

        public static void Build(string name)
        {
            IndexCatalogue catalogue = GetCatalogue(name);
            catalogue.Items = CreateProvider(catalogue).GetItems();
        }
    }
}

namespace Telerik.Search.WebControls
{
    /// <summary>Picks an index catalogue.</summary>
    public class IndexingServicesPicker : WebUITypeEditor<string>
    {
        public class PickerContainer : GenericContainer
        {
            public ListBox ServicesList { get { return GetControl<ListBox>("servicesList", true); } }
        }

        private PickerContainer container;

        protected PickerContainer Container { get { return container; } }

        public override string Value
        {
            get { EnsureChildControls(); return container.ServicesList.SelectedValue; }
            set { EnsureChildControls(); container.ServicesList.SelectedValue = value; }
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            container = new PickerContainer();
            ListBox list = new ListBox { ID = "servicesList" };
            foreach (IndexCatalogue catalogue in IndexingService.Catalogues)
                list.Items.Add(new ListItem(catalogue.Name, catalogue.Name));
            container.Controls.Add(list);
            Controls.Add(container);
        }
    }

    /// <summary>Answers ?IndexCatalogue=..&amp;SearchQuery=.. from the catalogue: each hit's title and link.</summary>
    public class SearchResult : CompositeControl
    {
        public string IndexCatalogue { get; set; }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            string query = Context.Request.QueryString["SearchQuery"];
            IndexCatalogue catalogue = Telerik.Search.IndexingService.GetCatalogue(Context.Request.QueryString["IndexCatalogue"] ?? IndexCatalogue);
            if (string.IsNullOrEmpty(query) || catalogue == null)
                return;
            StringBuilder html = new StringBuilder("<ul class=\"searchResults\">");
            foreach (IIndexerInfo hit in catalogue.Search(query))
                html.AppendFormat("<li><a href=\"{0}\">{1}</a></li>", HttpUtility.HtmlAttributeEncode(ResolveUrl(hit.Url)), HttpUtility.HtmlEncode(Telerik.Search.IndexCatalogue.TitleOf(hit)));
            Controls.Add(new LiteralControl(html.Append("</ul>").ToString()));
        }
    }

    /// <summary>
    /// The host's search administration: a new index of each registered client (its settings
    /// control, a name and "Create"), and each index with its view control and "Build".
    /// </summary>
    public class IndexingAdmin : CompositeControl
    {
        public IIndexingSupportModule Module { get; set; }

        private static Control Create(IndexingServiceClientInfo client, string typeName)
        {
            return (Control)Activator.CreateInstance(client.ProviderType.Assembly.GetType(typeName));
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            Label message = new Label { ID = "indexMessage", CssClass = "error" };
            Controls.Add(message);
            foreach (IndexingServiceClientInfo client in Module.GetSeviceClients().OfType<IndexingServiceClientInfo>())
            {
                GenericContainer panel = new GenericContainer { ID = "new" + client.Name };
                panel.Controls.Add(new LiteralControl("<h3>New index: " + HttpUtility.HtmlEncode(client.Title) + "</h3>"));
                TextBox name = new TextBox { ID = "name" };
                panel.Controls.Add(name);
                Control settings = Create(client, client.SettingsControlType);
                settings.ID = "settings";
                panel.Controls.Add(settings);
                Button create = new Button { ID = "create", Text = "Create index" };
                create.Click += (sender, e) =>
                {
                    try
                    {
                        Telerik.Search.IndexingService.CreateCatalogue(name.Text, client, ((ISettingsControl)settings).GetSettings());
                        Context.Response.Redirect(Context.Request.RawUrl);
                    }
                    catch (ArgumentException ex)
                    {
                        message.Text = HttpUtility.HtmlEncode("The index was refused: " + ex.Message);
                    }
                };
                panel.Controls.Add(create);
                Controls.Add(panel);
            }
            int i = 0;
            foreach (IndexCatalogue catalogue in Telerik.Search.IndexingService.Catalogues)
            {
                GenericContainer panel = new GenericContainer { ID = "index" + i++ };
                panel.Controls.Add(new LiteralControl(string.Format("<h3>{0}</h3><p>{1} items indexed</p>", HttpUtility.HtmlEncode(catalogue.Name), catalogue.Items == null ? 0 : catalogue.Items.Count)));
                Control view = Create(catalogue.Client, catalogue.Client.ViewControlType);
                ((ISearchViewControl)view).InitializeSettings(catalogue.Settings);
                panel.Controls.Add(view);
                Button build = new Button { ID = "build", Text = "Build " + catalogue.Name };
                string name = catalogue.Name;
                build.Click += (sender, e) =>
                {
                    Telerik.Search.IndexingService.Build(name);
                    Context.Response.Redirect(Context.Request.RawUrl);
                };
                panel.Controls.Add(build);
                Controls.Add(panel);
            }
        }
    }
}
