/*
 * Exercises WikiManager against the configured content providers: creating and saving wikis,
 * paging them, deleting one with its pages, creating and finding pages, and building page links.
 * xUnit builds a new instance for each test, so the constructor signs in "admin" before every
 * test, and the owner and author checks rest on that name. Tests that need the Intranet provider
 * build their own manager for it; the others share the one built with null.
 */
using System;
using System.Linq;
using Telerik.Cms.Engine;
using Xunit;

namespace Telerik.Wiki.Tests
{
   public class WikiManagerTests
   {
      /// <summary>
      /// Built with null instead of a provider name; the Intranet tests show that a named provider
      /// can give other defaults, such as the DisplayName of a new page.
      /// </summary>
      private readonly WikiManager manager = new WikiManager(null);

      public WikiManagerTests()
      {
         Users.SignIn("admin");
      }

      /// <summary>
      /// Creates a page under the wiki, sets its Name metadata to the page name and saves it
      /// through the manager's content manager, so FindContent and GetWikiPath can look it up by
      /// wiki and name.
      /// </summary>
      private IContent AddPage(IWiki wiki, string page)
      {
         IContent content = manager.CreateWikiItem(wiki.Name);
         content.SetMetaData("Name", page);
         manager.Content.SaveContent(content);
         return content;
      }

      [Fact]
      public void CreateWiki_IsOwnedByTheCurrentUserAndFoundOnceSaved()
      {
         string name = SiteTests.NewName("Team");
         IWiki wiki = manager.CreateWiki(name);
         // A created wiki is not found by name until SaveWiki stores it.
         Assert.Null(manager.GetWiki(name));

         manager.SaveWiki(wiki);

         Assert.Same(wiki, manager.GetWiki(wiki.ID));
         Assert.Same(wiki, manager.GetWiki(name));
         Assert.Equal("admin", wiki.Owner);
         Assert.True(wiki.InheritsPermissions);
      }

      [Fact]
      public void GetWikis_GivesASortedPageAndTheTotal()
      {
         var isolated = new WikiManager("Intranet");
         string prefix = SiteTests.NewName("P");
         foreach (string name in new[] { "c", "a", "b" })
         {
            isolated.SaveWiki(isolated.CreateWiki(prefix + name));
         }
         int total = 0;

         // The first two arguments act as a start index and a count: the page must equal the full
         // list with one skipped and two taken, so if only c, b and a existed, sorted descending,
         // the page would be b, a; total comes back as the count of all wikis.
         var page = isolated.GetWikis(1, 2, ref total, "Name DESC").Cast<IWiki>().Select(w => w.Name);

         Assert.Equal(isolated.SelectCount(), total);
         Assert.True(total >= 3);
         // Zero and zero return the whole list, which is the reference for the page and for the
         // ordinal descending order.
         var all = isolated.GetWikis(0, 0, "Name DESC").Cast<IWiki>().Select(w => w.Name).ToList();
         Assert.Equal(all.Skip(1).Take(2), page);
         Assert.Equal(all.OrderByDescending(n => n, StringComparer.Ordinal), all);
      }

      [Fact]
      public void DeleteWiki_RemovesItsPagesAndNoOtherWikisPages()
      {
         IWiki doomed = manager.CreateWiki(SiteTests.NewName("Doomed"));
         IWiki kept = manager.CreateWiki(SiteTests.NewName("Kept"));
         manager.SaveWiki(doomed);
         manager.SaveWiki(kept);
         AddPage(doomed, "Home");
         AddPage(kept, "Home");

         // Only the deleted wiki's pages go; the kept wiki's Home page, with the same page name,
         // must still be found.
         manager.DeleteWiki(doomed.ID);

         Assert.Null(manager.GetWiki(doomed.ID));
         Assert.Null(manager.FindContent(doomed.Name, "Home"));
         Assert.NotNull(manager.FindContent(kept.Name, "Home"));
      }

      [Fact]
      public void CreateWikiItem_TiesThePageToItsWiki()
      {
         IWiki wiki = manager.CreateWiki(SiteTests.NewName("Items"));
         manager.SaveWiki(wiki);

         IContent page = manager.CreateWikiItem(wiki.Name);

         Assert.Equal(wiki.ID, page.ParentID);
         Assert.Equal("admin", page.GetMetaData("Author"));
         Assert.Equal(wiki.Name, page.GetMetaData("Wiki"));
         Assert.Equal(true, page.GetMetaData("DisplayName"));
         Assert.Equal("text/html", page.MimeType);
      }

      [Fact]
      public void CreateWikiItem_TakesTheDisplayNameDefaultOfTheProvider()
      {
         var intranet = new WikiManager("Intranet");
         IWiki wiki = intranet.CreateWiki(SiteTests.NewName("Items"));
         intranet.SaveWiki(wiki);

         // The Intranet provider gives false for DisplayName, where the shared manager gives true.
         Assert.Equal(false, intranet.CreateWikiItem(wiki).GetMetaData("DisplayName"));
      }

      [Fact]
      public void CreateWikiItem_RejectsAMissingWiki()
      {
         Assert.Throws<ArgumentException>(() => manager.CreateWikiItem(SiteTests.NewName("Missing")));
         Assert.Throws<ArgumentNullException>(() => manager.CreateWikiItem((IWiki)null));
      }

      [Fact]
      public void FindContent_FindsAPageByWikiAndName()
      {
         IWiki wiki = manager.CreateWiki(SiteTests.NewName("Find"));
         manager.SaveWiki(wiki);
         IContent page = AddPage(wiki, "Setup");

         Assert.Equal(page.ID, manager.FindContent(wiki.Name, "Setup").ID);
         Assert.Null(manager.FindContent(wiki.Name, "Other"));
         // An empty page name or a null wiki name finds nothing instead of throwing.
         Assert.Null(manager.FindContent(wiki.Name, string.Empty));
         Assert.Null(manager.FindContent(null, "Setup"));
      }

      [Fact]
      public void GetWikiPath_LeadsToAnExistingPageOrToTheCreationQuery()
      {
         IWiki wiki = manager.CreateWiki(SiteTests.NewName("Path"));
         manager.SaveWiki(wiki);
         IContent page = AddPage(wiki, "Setup");
         bool exists;

         string existing = manager.GetWikiPath("~/wiki.aspx", wiki.Name, "Setup", out exists);
         Assert.True(exists);
         // For an existing page the link is "/wiki" followed by the provider's content URL of that
         // page.
         Assert.Equal("/wiki" + manager.Content.Provider.GetContentUrl(page), existing);

         // For a missing page, exists is false and the link is the resolved page with wikiname and
         // wikipage added to its query; an existing query keeps its values and gets "&" before
         // them, and an absolute URL gives only the query part.
         Assert.Equal("/wiki.aspx?wikiname=" + wiki.Name + "&wikipage=New", manager.GetWikiPath("~/wiki.aspx", wiki.Name, "New", out exists));
         Assert.False(exists);
         Assert.Equal("/wiki.aspx?x=1&wikiname=" + wiki.Name + "&wikipage=New", manager.GetWikiPath("~/wiki.aspx?x=1", wiki.Name, "New"));
         Assert.Equal("?wikiname=" + wiki.Name + "&wikipage=New", manager.GetWikiPath("http://host/wiki.aspx", wiki.Name, "New"));
      }
   }
}
