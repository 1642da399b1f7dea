// Stand-in for the CMS host: modules, toolbox, pages and site map, URL routing of content URLs,
// and the loading of embedded templates.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Web;
using System.Web.Caching;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms.Engine;
using Telerik.Framework.Web;
using Telerik.Security.Permissions;

namespace Telerik.Web
{
    public interface IToolboxItem
    {
        Type ControlType { get; }
        string DisplayName { get; set; }
        string Description { get; set; }
    }

    public class ToolboxItem : IToolboxItem
    {
        public ToolboxItem(Type controlType) { ControlType = controlType; }
        public Type ControlType { get; private set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
    }

    /// <summary>A module the CMS loads: its name, texts, toolbox, security roots and control panel.</summary>
    public abstract class SecuredModule
    {
        public abstract string Name { get; }
        public abstract string Title { get; }
        public abstract string Description { get; }
        public abstract IList<IToolboxItem> Controls { get; }
        public abstract ISecured SecurityRoot { get; }
        public abstract IDictionary<string, ISecured> SecurityRoots { get; }
        public abstract Control CreateControlPanel(TemplateControl parent);
    }

    public interface IUrlRewriteData
    {
        object Data { get; }
    }

    public class UrlRewriteData : IUrlRewriteData
    {
        public UrlRewriteData(object data) { Data = data; }
        public object Data { get; private set; }
    }

    public interface IUrlService
    {
        bool TryResolveDynamicLinks(ref string content);
    }

    public static class UrlServices
    {
        /// <summary>
        /// This stub always returns null, so callers get no URL service, whereas the CMS's
        /// UrlServices returns its content URL service for resolving dynamic links.
        /// </summary>
        public static IUrlService GetContentService() { return null; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class EmbeddedTemplateAttribute : Attribute
    {
        private readonly string description;

        /// <summary>
        /// Only the description is kept here; the resource name, default external path, front-end
        /// flag and last-modified text are ignored, while the CMS's attribute exposes them as
        /// properties.
        /// </summary>
        public EmbeddedTemplateAttribute(string resourceName, string description, string defaultExternalPath, bool isFrontEnd, string lastModified)
        {
            this.description = description;
        }

        public virtual string Description { get { return description; } }
    }

    public static class ControlHelper
    {
        public static T GetChildControl<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                T found = child as T ?? GetChildControl<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    /// <summary>Serves templates embedded in assemblies under ~/Embedded/{assembly}/{resource}.</summary>
    public class EmbeddedTemplateProvider : VirtualPathProvider
    {
        public const string Root = "~/Embedded/";

        public static string GetVirtualPath(Assembly assembly, string resourceName)
        {
            return Root + assembly.GetName().Name + "/" + resourceName;
        }

        private static Stream Open(string virtualPath)
        {
            string path = VirtualPathUtility.ToAppRelative(virtualPath);
            if (!path.StartsWith(Root, StringComparison.OrdinalIgnoreCase))
                return null;
            string[] parts = path.Substring(Root.Length).Split(new[] { '/' }, 2);
            Assembly assembly = parts.Length < 2 ? null : AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == parts[0]);
            return assembly == null ? null : assembly.GetManifestResourceStream(parts[1]);
        }

        public override bool FileExists(string virtualPath)
        {
            using (Stream stream = Open(virtualPath))
                return stream != null || Previous.FileExists(virtualPath);
        }

        public override VirtualFile GetFile(string virtualPath)
        {
            using (Stream stream = Open(virtualPath))
            {
                if (stream == null)
                    return Previous.GetFile(virtualPath);
                MemoryStream copy = new MemoryStream();
                stream.CopyTo(copy);
                return new EmbeddedFile(virtualPath, copy.ToArray());
            }
        }

        public override CacheDependency GetCacheDependency(string virtualPath, IEnumerable virtualPathDependencies, DateTime utcStart)
        {
            return VirtualPathUtility.ToAppRelative(virtualPath).StartsWith(Root, StringComparison.OrdinalIgnoreCase) ? null : Previous.GetCacheDependency(virtualPath, virtualPathDependencies, utcStart);
        }

        private class EmbeddedFile : VirtualFile
        {
            private readonly byte[] data;
            public EmbeddedFile(string virtualPath, byte[] data) : base(virtualPath) { this.data = data; }
            public override Stream Open() { return new MemoryStream(data); }
        }
    }

    /// <summary>
    /// The host's HTTP module: registers the embedded templates and routes content URLs
    /// ("/page/{id}.aspx" made from a page "/page.aspx") back to their page with the item.
    /// </summary>
    public class CmsHttpModule : IHttpModule
    {
        private static bool registered;

        public void Init(HttpApplication application)
        {
            lock (typeof(CmsHttpModule))
            {
                if (!registered)
                {
                    HostingEnvironment.RegisterVirtualPathProvider(new EmbeddedTemplateProvider());
                    registered = true;
                }
            }
            application.BeginRequest += (sender, e) => Route(((HttpApplication)sender).Context);
            // Once the page's handler is made, the request shows its own URL again, so that the
            // page's links and form post back to the content URL.
            application.PostMapRequestHandler += (sender, e) =>
            {
                HttpContext context = ((HttpApplication)sender).Context;
                string original = context.Items[OriginalPathKey] as string;
                if (original != null)
                    context.RewritePath(original, string.Empty, context.Request.QueryString.ToString(), true);
            };
        }

        private const string OriginalPathKey = "Telerik.Web.CmsHttpModule.OriginalPath";

        private static void Route(HttpContext context)
        {
            string path = context.Request.AppRelativeCurrentExecutionFilePath;
            if (!path.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase))
                return;
            int slash = path.LastIndexOf('/');
            Guid id;
            if (slash <= 1 || !Guid.TryParse(path.Substring(slash + 1, path.Length - slash - 6), out id))
                return;
            foreach (ContentProviderBase provider in ContentManager.Providers.Values)
            {
                if (provider.GetContent(id) != null)
                {
                    context.Items[provider.ContentItemKey] = new UrlRewriteData(id);
                    context.Items[OriginalPathKey] = context.Request.Path;
                    context.RewritePath(path.Substring(0, slash) + ".aspx", null, context.Request.QueryString.ToString());
                    return;
                }
            }
        }

        public void Dispose() { }
    }
}

namespace Telerik.Framework.Web
{
    public static class ControlUtils
    {
        private class EmptyTemplate : ITemplate
        {
            public void InstantiateIn(Control container) { }
        }

        /// <summary>The template at the path when one is given, else the embedded one of that name.</summary>
        public static ITemplate GetTemplate(string path, string embeddedName, Type assemblyInfo, Type localizationAssemblyInfo, Type controlType, string providerName)
        {
            if (!string.IsNullOrEmpty(path))
                return Load(path);
            if (string.IsNullOrEmpty(embeddedName))
                return new EmptyTemplate();
            foreach (Type type in new[] { assemblyInfo, controlType })
            {
                for (Type t = type; t != null; t = t.BaseType)
                {
                    if (t.Assembly.GetManifestResourceInfo(embeddedName) != null)
                        return Load(Telerik.Web.EmbeddedTemplateProvider.GetVirtualPath(t.Assembly, embeddedName));
                }
            }
            throw new InvalidOperationException("No embedded template named " + embeddedName);
        }

        public static ITemplate GetTemplate<TDefault>(string path) where TDefault : ITemplate, new()
        {
            return string.IsNullOrEmpty(path) ? new TDefault() : Load(path);
        }

        /// <summary>A loaded template whose controls exist as soon as it is instantiated, as on .NET.</summary>
        private class BuiltTemplate : ITemplate
        {
            private readonly ITemplate template;

            public BuiltTemplate(ITemplate template) { this.template = template; }

            public void InstantiateIn(Control container)
            {
                int count = container.Controls.Count;
                template.InstantiateIn(container);
                for (int i = count; i < container.Controls.Count; i++)
                {
                    UserControl control = container.Controls[i] as UserControl;
                    if (control != null)
                        control.InitializeAsUserControl(HttpContext.Current.Handler as Page);
                }
            }
        }

        private static ITemplate Load(string virtualPath)
        {
            TemplateControl loader = (HttpContext.Current != null ? HttpContext.Current.Handler as TemplateControl : null) ?? new UserControl();
            return new BuiltTemplate(loader.LoadTemplate(virtualPath));
        }

        /// <summary>The control itself, or else its nearest parent, that is a T.</summary>
        public static T FindParent<T>(Control control) where T : class
        {
            while (control != null && !(control is T))
                control = control.Parent;
            return control as T;
        }

        /// <summary>The page, counted from 0, that the "page" entry of a URL made with PagerUrl asks for.</summary>
        public static int PageIndex(HttpRequest request)
        {
            int page;
            return int.TryParse(request.QueryString["page"], out page) && page > 1 ? page - 1 : 0;
        }

        /// <summary>The URL without its "page" entry, ready for a page number: "/a.aspx?x=1&amp;page=".</summary>
        public static string PagerUrl(string url)
        {
            url = RemoveQueryStringKey(url, "page");
            return url + (url.Contains("?") ? "&page=" : "?page=");
        }

        public static string RemoveQueryStringKey(string url, string key)
        {
            int query = url.IndexOf('?');
            if (query < 0)
                return url;
            var parts = url.Substring(query + 1).Split('&').Where(p => p.Length > 0 && !p.Split('=')[0].Equals(key, StringComparison.OrdinalIgnoreCase)).ToArray();
            return url.Substring(0, query) + (parts.Length > 0 ? "?" + string.Join("&", parts) : string.Empty);
        }
    }
}

namespace Telerik.Framework.Web.Design
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ControlDesignerAttribute : Attribute
    {
        public ControlDesignerAttribute(string designerTypeName) { DesignerTypeName = designerTypeName; }
        public string DesignerTypeName { get; private set; }
    }
}

namespace Telerik.Cms
{
    public interface ICmsPage
    {
        Guid ID { get; }
        CmsUrl DefaultUrl { get; }
    }

    public class CmsUrl
    {
        public CmsUrl(string url) { Url = url; }
        public string Url { get; private set; }
    }

    public class CmsPage : ICmsPage
    {
        public CmsPage(Guid id, string url) { ID = id; DefaultUrl = new CmsUrl(url); }
        public Guid ID { get; private set; }
        public CmsUrl DefaultUrl { get; private set; }
    }

    /// <summary>The host's pages: each page of the site is known by its app-relative URL.</summary>
    public class CmsManager
    {
        public object GetPage(Guid pageId)
        {
            SiteMapNode node = System.Web.SiteMap.Provider.FindSiteMapNodeFromKey(pageId.ToString());
            return node == null ? null : new CmsPage(pageId, VirtualPathUtility.ToAppRelative(node.Url));
        }
    }
}

namespace Telerik.Cms.Web
{
    public class CmsSiteMapNode : SiteMapNode
    {
        public CmsSiteMapNode(SiteMapProvider provider, Guid pageId, string url, string title)
            : base(provider, pageId.ToString(), url, title)
        {
            PageID = pageId;
        }

        public Guid PageID { get; private set; }
    }

    /// <summary>The host's site map: one node a page (.aspx file) at the site's root.</summary>
    public class CmsSiteMapProvider : StaticSiteMapProvider
    {
        private SiteMapNode root;

        public override SiteMapNode BuildSiteMap()
        {
            lock (this)
            {
                if (root != null)
                    return root;
                Clear();
                root = new SiteMapNode(this, "root", "~/", "Site");
                AddNode(root);
                foreach (string file in System.IO.Directory.GetFiles(HostingEnvironment.ApplicationPhysicalPath, "*.aspx").OrderBy(f => f))
                {
                    string url = VirtualPathUtility.ToAbsolute("~/" + System.IO.Path.GetFileName(file));
                    AddNode(new CmsSiteMapNode(this, PageId(url), url, System.IO.Path.GetFileNameWithoutExtension(file)), root);
                }
                return root;
            }
        }

        private static Guid PageId(string url)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return new Guid(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(url.ToLowerInvariant())));
        }

        protected override SiteMapNode GetRootNodeCore()
        {
            return BuildSiteMap();
        }

        /// <summary>The node of the page that serves the request, also for a content URL.</summary>
        public override SiteMapNode CurrentNode
        {
            get
            {
                Page page = HttpContext.Current == null ? null : HttpContext.Current.Handler as Page;
                return page == null ? null : FindSiteMapNode(VirtualPathUtility.ToAbsolute(page.AppRelativeVirtualPath));
            }
        }
    }

    public enum CmsPageMode { Live, Design, Preview }

    public class CmsPageBase : Page
    {
        public CmsPageMode PageMode
        {
            get
            {
                CmsPageMode mode;
                return Enum.TryParse(Request.QueryString["cmspagemode"], true, out mode) ? mode : CmsPageMode.Live;
            }
        }
    }

    public static class UrlHelper
    {
        public static string ResolveUrl(string url)
        {
            return url != null && url.StartsWith("~") ? VirtualPathUtility.ToAbsolute(url) : url;
        }
    }
}
