// Stand-in for the CMS host: the generic content store. Content, meta fields, tags, categories and
// comments are kept in memory for the lifetime of the site; search, sort and paging by meta fields
// are done here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Provider;
using System.Linq;
using System.Web.Configuration;
using Telerik.Security;

namespace Telerik.Cms.Engine
{
    public enum MetaValueTypes { String, ShortText, LongText, Integer, DateTime, Boolean }

    public enum SearchCondition { Equals, Equal_And, NotEquals, Contains, StartsWith, Like }

    public enum JoinType { None, And, Or }

    public interface IMetaInfo
    {
        string Key { get; }
        MetaValueTypes ValueType { get; }
        object DefaultValue { get; }
    }

    public interface IMetaSearchInfo
    {
        string Key { get; }
        object Value { get; }
        SearchCondition Condition { get; }
    }

    public class MetaSearchInfo : IMetaSearchInfo
    {
        public MetaSearchInfo(MetaValueTypes valueType, string key, object value, SearchCondition condition)
            : this(valueType, key, value, condition, JoinType.None)
        {
        }

        /// <summary>
        /// The joinType argument is dropped in this stub, and Matches requires every criterion to
        /// hold, so a criterion built with JoinType.Or still narrows the result as if joined by
        /// And.
        /// </summary>
        public MetaSearchInfo(MetaValueTypes valueType, string key, object value, SearchCondition condition, JoinType joinType)
        {
            this.ValueType = valueType;
            this.Key = key;
            this.Value = value;
            this.Condition = condition;
        }

        public MetaValueTypes ValueType { get; private set; }
        public string Key { get; private set; }
        public object Value { get; private set; }
        public SearchCondition Condition { get; private set; }
    }

    public class MetaInfo : IMetaInfo
    {
        public string Key { get; set; }
        public MetaValueTypes ValueType { get; set; }
        public object DefaultValue { get; set; }
    }

    public interface IOwnership
    {
        string Owner { get; }
    }

    public interface IDynamicLinkContainer
    {
        bool HasDynamicLinks { get; }
    }

    public interface IContent
    {
        Guid ID { get; }
        Guid ParentID { get; set; }
        object Content { get; set; }
        string MimeType { get; }
        DateTime DateCreated { get; }
        DateTime DateModified { get; }
        string UrlWithExtension { get; }
        object GetMetaData(string key);
        void SetMetaData(string key, object value);
    }

    public interface ICategory
    {
        Guid ID { get; }
        string CategoryName { get; set; }
        Guid ParentCategoryID { get; set; }
    }

    public interface ITag
    {
        Guid ID { get; }
        string TagName { get; }
    }

    public interface IComment
    {
        Guid ID { get; }
        IContent Parent { get; }
    }

    public class ContentItem : IContent, IOwnership, IDynamicLinkContainer
    {
        private Dictionary<string, object> meta = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public ContentItem(ContentProviderBase provider, string mimeType)
        {
            this.Provider = provider;
            this.ID = Guid.NewGuid();
            this.MimeType = mimeType;
            this.Owner = SecurityManager.GetCurrentUserName();
        }

        internal ContentProviderBase Provider { get; private set; }
        public Guid ID { get; private set; }
        public Guid ParentID { get; set; }
        public object Content { get; set; }
        public string MimeType { get; private set; }
        public DateTime DateCreated { get; internal set; }
        public DateTime DateModified { get; internal set; }
        public string Owner { get; internal set; }
        public bool HasDynamicLinks { get { return false; } }
        public string UrlWithExtension { get { return Provider.GetContentUrl(this); } }

        internal IEnumerable<string> MetaKeys { get { return meta.Keys.ToList(); } }

        public object GetMetaData(string key)
        {
            object value;
            return meta.TryGetValue(key, out value) ? value : null;
        }

        public void SetMetaData(string key, object value)
        {
            meta[key] = value;
        }

        internal ContentItem Copy()
        {
            ContentItem copy = (ContentItem)MemberwiseClone();
            copy.meta = new Dictionary<string, object>(meta, StringComparer.OrdinalIgnoreCase);
            return copy;
        }
    }

    public class Comment : IComment
    {
        internal ContentProviderBase Provider { get; set; }
        public Guid ID { get; internal set; }
        public Guid ParentID { get; set; }
        public string Author { get; set; }
        public string Text { get; set; }
        public bool Visible { get; set; }
        public DateTime DateCreated { get; internal set; }
        public IContent Parent { get { return Provider.GetContent(ParentID); } }
    }

    public class Category : ICategory
    {
        public Guid ID { get; internal set; }
        public string CategoryName { get; set; }
        public Guid ParentCategoryID { get; set; }
    }

    public class Tag : ITag
    {
        public Guid ID { get; internal set; }
        public string TagName { get; internal set; }
    }

    /// <summary>The in-memory generic content provider of the host.</summary>
    public class ContentProviderBase : ProviderBase
    {
        private readonly Dictionary<Guid, ContentItem> items = new Dictionary<Guid, ContentItem>();
        private readonly List<Category> categories = new List<Category>();
        private readonly List<Tag> tags = new List<Tag>();
        private readonly Dictionary<Guid, List<Tag>> contentTags = new Dictionary<Guid, List<Tag>>();
        private readonly List<Comment> comments = new List<Comment>();
        private readonly Dictionary<Guid, List<ContentItem>> versions = new Dictionary<Guid, List<ContentItem>>();
        private readonly Dictionary<string, IMetaInfo> metaKeys = new Dictionary<string, IMetaInfo>(StringComparer.OrdinalIgnoreCase);
        protected readonly object SyncRoot = new object();

        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(name, config);
            // metaFields="Name:ShortText;Category:ShortText;DisplayName:Boolean:True"
            foreach (string field in (config["metaFields"] ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = field.Split(':');
                MetaInfo info = new MetaInfo { Key = parts[0].Trim() };
                if (parts.Length > 1)
                    info.ValueType = (MetaValueTypes)Enum.Parse(typeof(MetaValueTypes), parts[1].Trim(), true);
                if (parts.Length > 2)
                    info.DefaultValue = info.ValueType == MetaValueTypes.Boolean ? (object)bool.Parse(parts[2]) : parts[2];
                metaKeys[info.Key] = info;
            }
            this.AllowComments = config["allowComments"] != "false";
            this.AllowVersioning = config["allowVersioning"] != "false";
        }

        public string ContentItemKey { get { return "CntItem" + Name; } }
        public bool AllowWorkflow { get { return false; } }
        public bool AllowVersioning { get; private set; }
        public bool AllowComments { get; private set; }
        public bool AllowLocalization { get { return false; } }
        public string VersioningProviderName { get { return Name; } }
        public string ContentVersionViewUrl { get { return null; } }
        public string DefaultMetaField { get { return "Name"; } }
        public IDictionary<string, IMetaInfo> MetaKeys { get { return metaKeys; } }

        /// <summary>The part after the hosting page's path that leads back to the item.</summary>
        public virtual string GetContentUrl(IContent content)
        {
            return "/" + content.ID + ".aspx";
        }

        public virtual IContent CreateContent(string mimeType)
        {
            return new ContentItem(this, mimeType);
        }

        public virtual IContent GetContent(Guid id)
        {
            lock (SyncRoot)
            {
                ContentItem item;
                return items.TryGetValue(id, out item) ? item.Copy() : null;
            }
        }

        public virtual void SaveContent(IContent content)
        {
            ContentItem item = (ContentItem)content;
            lock (SyncRoot)
            {
                DateTime now = DateTime.Now;
                ContentItem stored;
                item.DateCreated = items.TryGetValue(item.ID, out stored) ? stored.DateCreated : now;
                item.DateModified = now;
                items[item.ID] = item.Copy();
                if (AllowVersioning)
                {
                    List<ContentItem> list;
                    if (!versions.TryGetValue(item.ID, out list))
                        versions[item.ID] = list = new List<ContentItem>();
                    ContentItem version = item.Copy();
                    version.Owner = SecurityManager.GetCurrentUserName();
                    list.Add(version);
                }
            }
        }

        /// <summary>The versions of an item, the first saved first; a version's Owner is the user who saved it.</summary>
        public virtual IList<IContent> GetVersions(Guid id)
        {
            lock (SyncRoot)
            {
                List<ContentItem> list;
                return versions.TryGetValue(id, out list) ? list.Select(v => (IContent)v.Copy()).ToList() : new List<IContent>();
            }
        }

        /// <summary>Makes the item's content and meta fields those of a version, as a new version.</summary>
        public virtual void Rollback(Guid id, int version)
        {
            IContent old = GetVersions(id)[version - 1];
            ContentItem item = (ContentItem)GetContent(id);
            item.Content = old.Content;
            foreach (string key in ((ContentItem)old).MetaKeys)
                item.SetMetaData(key, old.GetMetaData(key));
            SaveContent(item);
        }

        public virtual void DeleteContent(Guid id)
        {
            lock (SyncRoot)
            {
                items.Remove(id);
                contentTags.Remove(id);
                comments.RemoveAll(c => c.ParentID == id);
            }
        }

        public virtual IList GetContent(int from, int max, string sortExpression, Guid parentId, IMetaSearchInfo[] filter)
        {
            lock (SyncRoot)
            {
                IEnumerable<ContentItem> found = items.Values.Where(c => (parentId == Guid.Empty || c.ParentID == parentId) && Matches(c, filter));
                found = Sort(found, sortExpression).Skip(from);
                if (max > 0)
                    found = found.Take(max);
                return found.Select(c => (IContent)c.Copy()).ToList();
            }
        }

        public virtual int ContentCount(Guid parentId, IMetaSearchInfo[] filter)
        {
            return GetContent(0, 0, null, parentId, filter).Count;
        }

        private bool Matches(ContentItem content, IMetaSearchInfo[] filter)
        {
            if (filter == null)
                return true;
            foreach (IMetaSearchInfo info in filter)
            {
                string wanted = Convert.ToString(info.Value) ?? string.Empty;
                IEnumerable<string> values;
                if (info.Key == "Tag")
                    values = GetTags(content.ID).Select(t => t.TagName);
                else
                    values = new[] { Convert.ToString(content.GetMetaData(info.Key)) ?? string.Empty };
                bool match;
                // A tag matches by its whole name, as the tag overload of GetContent lists it.
                switch (info.Key == "Tag" ? SearchCondition.Equals : info.Condition)
                {
                    case SearchCondition.NotEquals:
                        match = !values.Any(v => string.Equals(v, wanted, StringComparison.OrdinalIgnoreCase));
                        break;
                    case SearchCondition.Contains:
                    case SearchCondition.Like:
                        wanted = wanted.Trim('%');
                        match = values.Any(v => v.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0);
                        break;
                    case SearchCondition.StartsWith:
                        match = values.Any(v => v.StartsWith(wanted, StringComparison.OrdinalIgnoreCase));
                        break;
                    default:
                        match = values.Any(v => string.Equals(v, wanted, StringComparison.OrdinalIgnoreCase));
                        break;
                }
                if (!match)
                    return false;
            }
            return true;
        }

        /// <summary>Sorts by "Field [ASC|DESC]", where Field is Created, Modified or a meta field.</summary>
        private static IEnumerable<ContentItem> Sort(IEnumerable<ContentItem> list, string sortExpression)
        {
            if (string.IsNullOrEmpty(sortExpression))
                return list.OrderBy(c => c.DateCreated);
            string[] parts = sortExpression.Trim().Split(' ');
            Func<ContentItem, object> key;
            if (parts[0] == "Created" || parts[0] == "DateCreated")
                key = c => c.DateCreated;
            else if (parts[0] == "Modified" || parts[0] == "DateModified")
                key = c => c.DateModified;
            else
                key = c => Convert.ToString(c.GetMetaData(parts[0]));
            bool descending = parts.Length > 1 && parts[1].Equals("DESC", StringComparison.OrdinalIgnoreCase);
            return descending ? list.OrderByDescending(key, Comparer<object>.Default) : list.OrderBy(key, Comparer<object>.Default);
        }

        public virtual IComment GetComment(Guid id)
        {
            lock (SyncRoot)
                return comments.FirstOrDefault(c => c.ID == id);
        }

        /// <summary>The comments of every item, the oldest first.</summary>
        public virtual IList<Comment> GetComments()
        {
            lock (SyncRoot)
                return comments.OrderBy(c => c.DateCreated).ToList();
        }

        /// <summary>The comments of an item, the oldest first.</summary>
        public virtual IList<Comment> GetComments(Guid parentId)
        {
            return GetComments().Where(c => c.ParentID == parentId).ToList();
        }

        public virtual Comment CreateComment(Guid parentId)
        {
            return new Comment { Provider = this, ID = Guid.NewGuid(), ParentID = parentId, Visible = true };
        }

        public virtual void SaveComment(Comment comment)
        {
            lock (SyncRoot)
            {
                if (!comments.Contains(comment))
                {
                    comment.DateCreated = DateTime.Now;
                    comments.Add(comment);
                }
            }
        }

        public virtual void DeleteComment(Guid id)
        {
            lock (SyncRoot)
                comments.RemoveAll(c => c.ID == id);
        }

        public virtual IList GetCategories()
        {
            lock (SyncRoot)
                return categories.OrderBy(c => c.CategoryName).Cast<ICategory>().ToList();
        }

        public virtual ICategory GetCategory(string name)
        {
            lock (SyncRoot)
                return categories.FirstOrDefault(c => string.Equals(c.CategoryName, name, StringComparison.OrdinalIgnoreCase));
        }

        public virtual ICategory CreateCategory()
        {
            return new Category { ID = Guid.NewGuid() };
        }

        public virtual void SaveCategory(ICategory category)
        {
            lock (SyncRoot)
            {
                categories.RemoveAll(c => c.ID == category.ID);
                categories.Add((Category)category);
            }
        }

        public virtual IList<ITag> GetTags(Guid contentId)
        {
            lock (SyncRoot)
            {
                List<Tag> list;
                return contentTags.TryGetValue(contentId, out list) ? list.Cast<ITag>().ToList() : new List<ITag>();
            }
        }

        public virtual IList GetTags()
        {
            lock (SyncRoot)
                return tags.Where(t => contentTags.Values.Any(l => l.Contains(t))).OrderBy(t => t.TagName).Cast<ITag>().ToList();
        }

        public virtual ITag GetTag(Guid id)
        {
            lock (SyncRoot)
                return tags.FirstOrDefault(t => t.ID == id);
        }

        public virtual ITag GetTag(string name)
        {
            lock (SyncRoot)
                return tags.FirstOrDefault(t => string.Equals(t.TagName, name, StringComparison.OrdinalIgnoreCase));
        }

        public virtual void SaveTags(Guid contentId, IEnumerable<string> names)
        {
            lock (SyncRoot)
            {
                List<Tag> list = new List<Tag>();
                foreach (string name in names.Select(n => n.Trim()).Where(n => n.Length > 0))
                {
                    Tag tag = (Tag)GetTag(name);
                    if (tag == null)
                        tags.Add(tag = new Tag { ID = Guid.NewGuid(), TagName = name });
                    if (!list.Contains(tag))
                        list.Add(tag);
                }
                contentTags[contentId] = list;
            }
        }
    }

    public class ContentManager
    {
        private static Dictionary<string, ContentProviderBase> providers;

        public ContentManager(string providerName)
        {
            ContentProviderBase provider;
            if (string.IsNullOrEmpty(providerName) || !Providers.TryGetValue(providerName, out provider))
                throw new ArgumentException("Unknown content provider: " + providerName);
            this.Provider = provider;
        }

        /// <summary>The providers of the "cmsEngine" configuration section.</summary>
        public static IDictionary<string, ContentProviderBase> Providers
        {
            get
            {
                if (providers == null)
                {
                    var loaded = new Dictionary<string, ContentProviderBase>();
                    var section = (ContentEngineSection)ConfigurationManager.GetSection("cmsEngine");
                    foreach (ProviderSettings settings in section.Providers)
                        loaded.Add(settings.Name, (ContentProviderBase)ProvidersHelper.InstantiateProvider(settings, typeof(ContentProviderBase)));
                    providers = loaded;
                }
                return providers;
            }
        }

        public ContentProviderBase Provider { get; private set; }

        public IDictionary<string, IMetaInfo> MetaKeys { get { return Provider.MetaKeys; } }

        public IContent CreateContent(string mimeType) { return Provider.CreateContent(mimeType); }
        public IContent GetContent(Guid id) { return Provider.GetContent(id); }
        /// <summary>
        /// GetStagedContent returns the same stored item as GetContent, and PublishContent does
        /// nothing, because this stub keeps no separate staged copy; in the CMS engine, content
        /// under workflow stays staged until it is published.
        /// </summary>
        public IContent GetStagedContent(Guid id) { return Provider.GetContent(id); }
        public void SaveContent(IContent content) { Provider.SaveContent(content); }
        public void DeleteContent(IContent content) { Provider.DeleteContent(content.ID); }
        public void PublishContent(Guid id) { }

        public IList GetContent(IMetaSearchInfo[] filter) { return Provider.GetContent(0, 0, null, Guid.Empty, filter); }
        public IList GetContent(string sortExpression, IMetaSearchInfo[] filter) { return Provider.GetContent(0, 0, sortExpression, Guid.Empty, filter); }
        public IList GetContent(int from, int max, IMetaSearchInfo[] filter) { return Provider.GetContent(from, max, null, Guid.Empty, filter); }
        public IList GetContent(int from, int max, string sortExpression, IMetaSearchInfo[] filter) { return Provider.GetContent(from, max, sortExpression, Guid.Empty, filter); }
        public IList GetContent(int from, int max, string sortExpression, Guid parentId) { return Provider.GetContent(from, max, sortExpression, parentId, null); }

        /// <summary>Content of a tag (by name), further narrowed by the criteria.</summary>
        public IList GetContent(int from, int max, string sortExpression, string tagName, string category, string culture, string[] metaKeys, IMetaSearchInfo[] filter)
        {
            var all = new List<IMetaSearchInfo>(filter ?? new IMetaSearchInfo[0]);
            all.Add(new MetaSearchInfo(MetaValueTypes.String, "Tag", tagName, SearchCondition.Equals));
            return Provider.GetContent(from, max, sortExpression, Guid.Empty, all.ToArray());
        }

        public int ContentCount(Guid parentId) { return Provider.ContentCount(parentId, null); }
        public int ContentCount(IMetaSearchInfo[] filter) { return Provider.ContentCount(Guid.Empty, filter); }

        public IList GetCategories() { return Provider.GetCategories(); }
        public IList GetCategories(bool sorted, bool countContent) { return Provider.GetCategories(); }
        public ICategory GetCategory(string name) { return Provider.GetCategory(name); }
        public ICategory CreateCategory() { return Provider.CreateCategory(); }
        public void SaveCategory(ICategory category) { Provider.SaveCategory(category); }
        public void InvalidateCategoryCountCache(string category) { }

        public IComment GetComment(Guid id) { return Provider.GetComment(id); }

        public ITag GetTag(Guid id) { return Provider.GetTag(id); }
        public ITag GetTag(string name) { return Provider.GetTag(name); }
        public IList GetTags(string category, string culture, bool countContent) { return Provider.GetTags(); }
        public IList<ITag> GetTags(Guid contentId) { return Provider.GetTags(contentId); }

        /// <summary>Null leaves the item's tags as they are.</summary>
        public void SaveTags(Guid contentId, List<string> tags)
        {
            if (tags != null)
                Provider.SaveTags(contentId, tags);
        }

        /// <summary>Resolves a dynamic link to an item's URL.</summary>
        public static string ResolveItemUrl(string provider, Guid id, bool resolveAsAbsoluteUrl)
        {
            ContentProviderBase p;
            IContent item = Providers.TryGetValue(provider, out p) ? p.GetContent(id) : null;
            return item == null ? null : item.UrlWithExtension;
        }
    }

    public delegate string ItemUrlResolver(string provider, Guid id, bool resolveAsAbsoluteUrl);

    /// <summary>Dynamic links are not used by this stand-in: content is stored as it is written.</summary>
    public static class LinkParser
    {
        public static string ResolveLinks(string content, ItemUrlResolver resolver) { return content; }
        public static string ResolveLinks(string content, ItemUrlResolver resolver, string culture, bool forEditing, bool absolute) { return content; }
        public static string UnresolveLinks(string content) { return content; }
    }

    public class ContentEngineSection : ConfigurationSection
    {
        [ConfigurationProperty("providers")]
        public ProviderSettingsCollection Providers { get { return (ProviderSettingsCollection)this["providers"]; } }
    }
}
