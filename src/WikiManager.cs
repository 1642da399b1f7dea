using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using Telerik.Cms;
using Telerik.Cms.Engine;
using Telerik.Security;
using Telerik.Security.Permissions;
using Telerik.Wiki.Configuration;
using Telerik.Wiki.Resources;
using Telerik.Wiki.Security;
using Telerik.Web;
using Telerik.Cms.Web;

namespace Telerik.Wiki
{
   public class WikiManager
   {
      public const string WikiNameKey = "wikiname";
      public const string WikiPageKey = "wikipage";

      private readonly GenericContentElement settingsElement;

      #region Static members

      private static Dictionary<string, ISecured> securityRoots;
      private static readonly IDictionary<string, GenericContentElement> contentSettings;

      /// <summary>
      /// Configured generic content providers are loaded once per AppDomain, so a provider added to
      /// configuration later is unknown until restart. Add throws on a duplicate provider name.
      /// </summary>
      static WikiManager()
      {
         contentSettings = new Dictionary<string, GenericContentElement>();
         foreach (var element in ConfigHelper.Handler.GenericContentProviders)
         {
            contentSettings.Add(element.ProviderName, element);
         }
      }

      #endregion

      #region Instance members

      private string contentProviderName;
      private ContentManager contentManager;
      private IWikiProvider wikiProvider;

      /// <summary>
      /// Initialize a new WikiManager
      /// </summary>
      /// <param name="contentProviderName">The name of the provider to use. If null, the default provider is used.</param>
      public WikiManager(string contentProviderName)
      {
         if (string.IsNullOrEmpty(contentProviderName))
         {
            contentProviderName = DefaultContentProvider;
         }
         this.contentProviderName = contentProviderName;
         // Throws KeyNotFoundException when the name is not one of the configured generic content
         // providers.
         settingsElement = contentSettings[contentProviderName];
         contentManager = new ContentManager(contentProviderName);
         // The cast fails unless the content provider behind this name also implements
         // IWikiProvider.
         wikiProvider = (IWikiProvider)contentManager.Provider;
      }

      public static Dictionary<string, ISecured> SecurityRoots
      {
         get
         {
            // Lazy creation with no locking, so two first requests can each build a dictionary and
            // one replaces the other; each is filled before it is shared. One root is built per
            // configured provider name.
            if (securityRoots == null)
            {
               var roots = new Dictionary<string, ISecured>(ContentManager.Providers.Count);
               foreach (var providerName in contentSettings.Keys)
               {
                  roots.Add(providerName, new WikiGlobalPermissions(providerName));
               }
               securityRoots = roots;
            }
            return securityRoots;
         }
      }

      public static string DefaultContentProvider
      {
         get { return ConfigHelper.Handler.DefaultContentProvider; }
      }

      public ContentManager Content
      {
         get { return contentManager; }
      }

      public string AnonymousRole
      {
         get { return settingsElement.AnonymousRole; }
      }

      public WikiGlobalPermissions Permissions
      {
         // Throws if the provider is missing from SecurityRoots, for example when it is absent
         // from configuration.
         get { return (WikiGlobalPermissions)SecurityRoots[settingsElement.ProviderName]; }
      }

      public WikiItemPermissions GetPermissions(Guid objectID)
      {
         return new WikiItemPermissions(objectID, Permissions) { WikiManager = this };
      }

      public WikiItemPermissions GetPermissions(IWiki wiki)
      {
         return new WikiItemPermissions(wiki, Permissions) { WikiManager = this };
      }

      public WikiGlobalPermission GetPermission()
      {
         var pr = new WikiGlobalPermission(Permissions);
         pr.WikiManager = this;
         return pr;
      }

        public WikiGlobalPermission GetPermission(int requestRights)
      {
         var pr = new WikiGlobalPermission(Permissions, requestRights);
         pr.WikiManager = this;
         return pr;
      }

      public WikiItemPermission GetPermission(IWiki wiki)
      {
         var pr = new WikiItemPermission(wiki, Permissions);
         pr.WikiManager = this;
         return pr;
      }

      public WikiItemPermission GetPermission(IWiki wiki, int requestRights)
      {
         WikiItemPermission pr = new WikiItemPermission(wiki, Permissions, requestRights);
         pr.WikiManager = this;
         return pr;
      }

      public string ModuleName
      {
         get { return Messages.Module_Name; }
      }

      /// <summary>
      /// Create a new instance of the IWiki object
      /// </summary>
      public IWiki CreateWiki()
      {
         var wiki = wikiProvider.CreateWiki();
         WikiItemPermissions itemPermissions = new WikiItemPermissions(wiki, Permissions);
         itemPermissions.WikiManager = this;
         // reset permission with current user
         itemPermissions.ResetPermissions();
         return wiki;
      }

      /// <summary>
      /// Create a new instance of the IWiki object
      /// </summary>
      public IWiki CreateWiki(string name)
      {
         var wiki = wikiProvider.CreateWiki(name);
         WikiItemPermissions itemPermissions = new WikiItemPermissions(wiki, Permissions);
         itemPermissions.WikiManager = this;
         // reset permission with current user
         itemPermissions.ResetPermissions();
         return wiki;
      }


      public IList GetWikis()
      {
         return wikiProvider.GetWikis();
      }

      public IList GetWikis(int from, int max, string sortExp)
      {
         // The total count from the provider is discarded.
         int total = 0;
         return wikiProvider.GetWikis(from, max, ref total, sortExp);
      }

      public IList GetWikis(int from, int max, ref int total, string sortExp)
      {
         return wikiProvider.GetWikis(from, max, ref total, sortExp);
      }

      public IWiki GetWiki(Guid id)
      {
         return wikiProvider.GetWiki(id);
      }

      public int SelectCount()
      {
         return wikiProvider.SelectCount();
      }

      public IWiki GetWiki(string name)
      {
         return wikiProvider.GetWiki(name);
      }

      public void DeleteWiki(Guid id)
      {
         // Pages are found by wiki name, so they must be removed before the wiki record is deleted
         // or the lookup finds nothing.
         DeleteWikiContents(id);
         wikiProvider.DeleteWiki(id);
      }

      public void DeleteWiki(IWiki wiki)
      {
         DeleteWikiContents(wiki);
         wikiProvider.DeleteWiki(wiki);
      }

      public void SaveWiki(IWiki wiki)
      {
         wikiProvider.SaveWiki(wiki);
      }

      /// <summary>
      /// Remove wiki pages linked to specified wiki name
      /// </summary>
      /// <param name="id"></param>
      protected void DeleteWikiContents(Guid id)
      {
         var wiki = GetWiki(id);
         DeleteWikiContents(wiki);
      }

      /// <summary>
      /// Remove wiki pages linked to specified wiki name
      /// </summary>
      /// <param name="wiki"></param>
      protected void DeleteWikiContents(IWiki wiki)
      {
         // A null wiki or one with an empty name deletes no pages. An empty name would otherwise
         // match every page with an empty Wiki value.
         if (wiki != null && !string.IsNullOrEmpty(wiki.Name))
         {
            List<IMetaSearchInfo> searchElems = new List<IMetaSearchInfo>();
            searchElems.Add(new MetaSearchInfo(MetaValueTypes.String, "Wiki", wiki.Name, SearchCondition.Equal_And));
            IList contents = this.Content.GetContent(searchElems.ToArray());
            foreach (IContent content in contents)
            {
               this.Content.DeleteContent(content);
            }
         }
      }

      public IContent FindContent(string wikiName, string wikiPage)
      {
         // Both names are required. An empty one yields null rather than a broad search.
         if (string.IsNullOrEmpty(wikiPage))
            return null;
         if (string.IsNullOrEmpty(wikiName))
            return null;
         List<IMetaSearchInfo> searchElems = new List<IMetaSearchInfo>();
         searchElems.Add(new MetaSearchInfo(MetaValueTypes.String, "Name", wikiPage, SearchCondition.Equal_And));
         searchElems.Add(new MetaSearchInfo(MetaValueTypes.String, "Wiki", wikiName, SearchCondition.Equal_And));
         IList contents = this.Content.GetContent(searchElems.ToArray());
         // If several pages share the same name in a wiki, only the first one returned is used.
         if (contents.Count > 0)
         {
            return (IContent)contents[0];
         }
         return null;
      }

      /// <summary>
      /// Return the path and QueryString parameters for the content with the specified name, or the path 
      /// with parameters necessary for creation, if such a content does not exist.
      /// </summary>
      /// <param name="pageUrl">The url of the page hosting the wiki</param>
      /// <param name="wikiName">The name of the wiki</param>
      /// <param name="wikiPage">The name of the content</param>
      public string GetWikiPath(string pageUrl, string wikiName, string wikiPage)
      {
         bool contentExists;
         return GetWikiPath(pageUrl, wikiName, wikiPage, out contentExists);
      }

      /// <summary>
      /// Return the path and QueryString parameters for the content with the specified name, or the path 
      /// with parameters necessary for creation, if such a content does not exist.
      /// </summary>
      /// <param name="pageUrl">The url of the page hosting the wiki</param>
      /// <param name="wikiName">The name of the wiki</param>
      /// <param name="wikiPage">The name of the content</param>
      /// <param name="wikiContentExists">True - returns path to existing content, false - path to create page</param>
      public string GetWikiPath(string pageUrl, string wikiName, string wikiPage, out bool wikiContentExists)
      {
         // Return the url to the wiki page
         wikiContentExists = false;
         string urlPart = GetPageUrl(pageUrl);

         IContent page = FindContent(wikiName, wikiPage);

         string wikiUrl = null;
         if (page != null)
         {
            wikiContentExists = true;
            wikiUrl = this.Content.Provider.GetContentUrl(page);
            // For an existing page the ".aspx" of the host page is dropped and the content URL is
            // appended to it. For example "/site/wiki.aspx" becomes "/site/wiki" followed by the
            // content URL.
            urlPart = urlPart.Replace(".aspx", "");
         }
         if (page == null)
         {
            // The separator depends on whether the host URL already has a query string. For
            // example "/w.aspx" becomes "/w.aspx?wikiname=A&wikipage=B", while "/w.aspx?x=1"
            // becomes "/w.aspx?x=1&wikiname=A&wikipage=B". Names are URL-encoded.
            string separator = "?";
            if (urlPart.Contains(separator))
               separator = "&";
            wikiUrl = string.Format("{0}{1}={2}&{3}={4}",
                separator,
                WikiNameKey, HttpUtility.UrlEncode(wikiName),
                 WikiPageKey, HttpUtility.UrlEncode(wikiPage));
         }
         return urlPart + wikiUrl;
      }

      public string GetPageUrl(string pageUrl)
      {
         if (string.IsNullOrEmpty(pageUrl))
         {
            // With no URL given, the current site map node's page default URL is used. The page
            // returned by GetPage is dereferenced without a null check.
            CmsSiteMapNode currentNode = (CmsSiteMapNode)SiteMap.Provider.CurrentNode;

            if (currentNode != null)
            {
               CmsManager mgr = new CmsManager();
               ICmsPage page = mgr.GetPage(currentNode.PageID) as ICmsPage;
               pageUrl = page.DefaultUrl.Url;
            }
         }
         // Only app-relative paths ("~/...") are accepted. Anything else, including an absolute
         // URL, gives an empty string, so callers get a bare relative query or content URL.
         if (!string.IsNullOrEmpty(pageUrl) && VirtualPathUtility.IsAppRelative(pageUrl))
         {
            return VirtualPathUtility.ToAbsolute(pageUrl);
         }
         return string.Empty;
      }

      /// <summary>
      /// Create a new instance of a Content with ContentType "text/html" (i.e. HTML)
      /// </summary>
      /// <returns>new Content object</returns>
      public IContent CreateWikiItem(string wikiName)
      {
         IWiki wiki = GetWiki(wikiName);
         if (wiki == null)
         {
            throw new ArgumentException(string.Format(Messages.WikiDoesNotExist, wikiName));
         }
         return this.CreateWikiItem(wiki);      
      }

      /// <summary>
      /// Create a new instance of a Content with ContentType "text/html" (i.e. HTML)
      /// </summary>
      /// <returns>new Content object</returns>
      public IContent CreateWikiItem(IWiki wiki)
      {
         if (wiki == null)
         {
            throw new ArgumentNullException("wiki");
         }
         IContent content = this.Content.CreateContent("text/html");
         // Pages are tied to their wiki both by ParentID and by the Wiki name meta field. Deletion
         // and lookup search by name only.
         content.ParentID = wiki.ID;
         content.SetMetaData("Author", SecurityManager.GetCurrentUserName());
         content.SetMetaData("Wiki", wiki.Name);

         // Defaults to true unless the content provider defines a DisplayName meta key, whose
         // default must then be a bool or the cast throws.
         bool displayName = true;
         if (this.Content.MetaKeys.ContainsKey("DisplayName"))
         {
            displayName = (bool)this.Content.MetaKeys["DisplayName"].DefaultValue;
         }
         content.SetMetaData("DisplayName", displayName);

         return content;
      }

      #endregion
   }
}
