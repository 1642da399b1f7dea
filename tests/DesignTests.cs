using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Telerik.Wiki.WebControls;
using Xunit;

namespace Telerik.Wiki.Tests
{
   /// <summary>
   /// Design time in the example site's page editor page: the WikiView designer and the
   /// property editors of a WikiView, and a WikiView in design mode.
   /// </summary>
   [Collection("example site")]
   public class DesignTests : SiteTests
   {
      public DesignTests(ExampleSite site)
         : base(site)
      {
      }

      /// <summary>Creates a wiki with these pages besides its home page; returns its name.</summary>
      private static string WikiWithPages(Browser admin, params string[] pages)
      {
         string wiki = "Team" + Guid.NewGuid().ToString("N").Substring(0, 6);
         admin.Get("/Default.aspx");
         admin.Post("createWiki", "wikiName", wiki);
         string home = admin.Url;
         foreach (string page in pages)
         {
            admin.Get(home);
            admin.Post("createPage", "wikiPage", page);
         }
         return wiki;
      }

      private static string Property(Browser browser, string name)
      {
         return browser.TextOf(name);
      }

      [Fact]
      public void Designer_SetsTheWikiAndPage_AndTheWholeWikiOptionClearsThePage()
      {
         var admin = SignedIn("admin");
         string wiki = WikiWithPages(admin, "Setup");
         admin.Get("/Design.aspx");

         admin.Post(null, "wikiList", wiki);
         admin.Post(null, "wikiOption", "selectWikiItem", "pagesList", "Setup");
         Assert.Equal(wiki, Property(admin, "wikiName"));
         Assert.Equal("Setup", Property(admin, "wikiPage"));

         admin.Post(null, "wikiOption", "selectWiki");
         Assert.Equal(wiki, Property(admin, "wikiName"));
         Assert.Equal(string.Empty, Property(admin, "wikiPage"));
      }

      [Fact]
      public void PageBox_SuggestsTheWikisPagesHoldingTheText_SortedAndAtMostTen()
      {
         var admin = SignedIn("admin");
         var pages = Enumerable.Range(0, 11).Select(i => "Se" + (char)('k' - i)).Concat(new[] { "Other", "Bar" }).ToArray();
         string wiki = WikiWithPages(admin, pages);
         admin.Get("/Design.aspx");
         string box = Regex.Match(admin.Html, "name=\"([^\"]*pagesList)\"").Groups[1].Value;

         admin.Get("/Design.aspx?comboRequest=" + HttpUtility.UrlEncode(box) + "&text=Se&context[wikiName]=" + wiki);

         Assert.Equal(pages.Where(p => p.Contains("Se")).OrderBy(p => p, StringComparer.Ordinal).Take(10), admin.Html.Split('\n'));
      }

      [Fact]
      public void Pickers_ShowTheViewsValue_AndSetItOnApply()
      {
         var admin = SignedIn("admin");
         string wiki = WikiWithPages(admin);
         SearchTests.BuildIndex(admin, "~/Default.aspx");
         admin.Get("/Design.aspx");
         Assert.Matches("<input [^>]*rblWikis_0\"[^>]*checked=\"checked\"", admin.Html);

         admin.Post("applyWikiName", "rblWikis", wiki);
         Assert.Equal(wiki, Property(admin, "wikiName"));
         admin.Get("/Design.aspx");
         Assert.Matches("<input [^>]*value=\"" + wiki + "\" checked=\"checked\"", admin.Html);

         admin.Post("applyIndexCatalogue", "servicesList", "WikiPages");
         Assert.Equal("WikiPages", Property(admin, "indexCatalogue"));
         admin.Get("/Design.aspx");
         Assert.Contains("<option selected=\"selected\" value=\"WikiPages\">WikiPages</option>", admin.Html);
      }

      [Fact]
      public void DesignMode_ShowsWhichPageOfWhichWikiTheViewShows()
      {
         var admin = SignedIn("admin");
         string wiki = WikiWithPages(admin, "Setup");

         admin.Get("/Default.aspx?wikiname=" + wiki + "&wikipage=Setup&cmspagemode=design");

         Assert.Contains("The wiki page \"Setup\" of the wiki \"" + wiki + "\" is shown here.", admin.Html);
         Assert.DoesNotContain("wikiTabs", admin.Html);
      }

      private class TestWikiSelector : WikiSelector
      {
         public System.Collections.IList Pages(string wiki, string text) { return GetFilteredContentByWiki(wiki, text); }
      }

      [Fact]
      public void PageFilter_NeedsAWiki_AndWithoutTextGivesTheFirstPagesByName()
      {
         var manager = new WikiManager(null);
         IWiki wiki = manager.CreateWiki("Filter" + Guid.NewGuid().ToString("N"));
         manager.SaveWiki(wiki);
         foreach (string name in new[] { "b", "a", "c" })
         {
            var page = manager.CreateWikiItem(wiki);
            page.SetMetaData("Name", name);
            manager.Content.SaveContent(page);
         }
         var selector = new TestWikiSelector { MaxItemRequested = 2 };

         Assert.Null(selector.Pages(null, "a"));
         Assert.Equal(new[] { "a", "b" }, selector.Pages(wiki.Name, string.Empty).Cast<string>());
         Assert.Equal(new[] { "c" }, selector.Pages(wiki.Name, "c").Cast<string>());
      }
   }
}
