// Stand-in for the CMS host: versioning of content and the search index services.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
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
                    .Concat(new[] { "Name", "Category" }.Select(key => new VersionData { Key = key, Data = content.GetMetaData(key) })).ToArray()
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

        public override string Value { get; set; }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            container = new PickerContainer();
            container.Controls.Add(new ListBox { ID = "servicesList" });
            Controls.Add(container);
        }
    }

    /// <summary>Answers ?IndexCatalogue=..&amp;SearchQuery=.. from the catalogue.</summary>
    public class SearchResult : CompositeControl
    {
        public string IndexCatalogue { get; set; }
    }
}
