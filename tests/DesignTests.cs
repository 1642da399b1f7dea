/*
 * Checks design time through the admin session: the "/Design.aspx" page editor, whose designer
 * lists, page suggestion box and pickers set a WikiView's wiki, page and index catalogue, and a
 * wiki page opened with cmspagemode=design. WikiWithPages makes a wiki with CreateWiki and adds
 * each named page by posting createPage from the URL CreateWiki returns.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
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
         string wiki = NewName("Team");
         string home = CreateWiki(admin, wiki);
         foreach (string page in pages)
         {
            admin.Get(home);
            admin.Post("createPage", "wikiPage", page);
         }
         return wiki;
      }

      [Fact]
      public void Designer_SetsTheWikiAndPage_AndTheWholeWikiOptionClearsThePage()
      {
         var admin = SignedIn("admin");
         string wiki = WikiWithPages(admin, "Setup");
         admin.Get("/Design.aspx");

         admin.Post(null, "wikiList", wiki);
         admin.Post(null, "wikiOption", "selectWikiItem", "pagesList", "Setup");
         Assert.Equal(wiki, admin.TextOf("wikiName"));
         Assert.Equal("Setup", admin.TextOf("wikiPage"));

         admin.Post(null, "wikiOption", "selectWiki");
         Assert.Equal(wiki, admin.TextOf("wikiName"));
         Assert.Equal(string.Empty, admin.TextOf("wikiPage"));
      }

      [Fact]
      public void PageBox_SuggestsTheWikisPagesHoldingTheText_SortedAndAtMostTen()
      {
         var admin = SignedIn("admin");
         // Eleven pages, Sek down to Sea, all hold "Se", one more than the ten allowed, while
         // Other and Bar do not.
         var pages = Enumerable.Range(0, 11).Select(i => "Se" + (char)('k' - i)).Concat(new[] { "Other", "Bar" }).ToArray();
         string wiki = WikiWithPages(admin, pages);
         admin.Get("/Design.aspx");
         // The box's form name is taken from the page and URL-encoded, as ASP.NET names can hold
         // '$'.
         string box = Regex.Match(admin.Html, "name=\"([^\"]*pagesList)\"").Groups[1].Value;

         admin.Get("/Design.aspx?comboRequest=" + HttpUtility.UrlEncode(box) + "&text=Se&context[wikiName]=" + wiki);

         // Ordinal sorting keeps Sea to Sej and drops Sek; with empty text all pages qualify and
         // the ten are Bar, Other, then Sea to Seh, since ordinal order puts B before O before S.
         Assert.Equal(pages.Where(p => p.Contains("Se")).OrderBy(p => p, StringComparer.Ordinal).Take(10), admin.Html.Split('\n'));
         admin.Get("/Design.aspx?comboRequest=" + HttpUtility.UrlEncode(box) + "&text=&context[wikiName]=" + wiki);
         Assert.Equal(pages.OrderBy(p => p, StringComparer.Ordinal).Take(10), admin.Html.Split('\n'));
         // Without a wiki in the context the box suggests nothing.
         admin.Get("/Design.aspx?comboRequest=" + HttpUtility.UrlEncode(box) + "&text=Se");
         Assert.Equal(string.Empty, admin.Html);
      }

      [Fact]
      public void Pickers_ShowTheViewsValue_AndSetItOnApply()
      {
         var admin = SignedIn("admin");
         string wiki = WikiWithPages(admin);
         SearchTests.BuildIndex(admin, "~/Default.aspx");
         admin.Get("/Design.aspx");
         // Before any choice the first wiki option is checked.
         Assert.Matches("<input [^>]*rblWikis_0\"[^>]*checked=\"checked\"", admin.Html);

         admin.Post("applyWikiName", "rblWikis", wiki);
         Assert.Equal(wiki, admin.TextOf("wikiName"));
         admin.Get("/Design.aspx");
         Assert.Matches("<input [^>]*value=\"" + wiki + "\" checked=\"checked\"", admin.Html);

         admin.Post("applyIndexCatalogue", "servicesList", "WikiPages");
         Assert.Equal("WikiPages", admin.TextOf("indexCatalogue"));
         admin.Get("/Design.aspx");
         Assert.Contains("<option selected=\"selected\" value=\"WikiPages\">WikiPages</option>", admin.Html);
      }

      [Fact]
      public void DesignMode_ShowsWhichPageOfWhichWikiTheViewShows()
      {
         var admin = SignedIn("admin");
         string wiki = WikiWithPages(admin, "Setup");

         // The cmspagemode=design entry puts the page into design mode.
         admin.Get("/Default.aspx?wikiname=" + wiki + "&wikipage=Setup&cmspagemode=design");

         Assert.Contains("The wiki page \"Setup\" of the wiki \"" + wiki + "\" is shown here.", admin.Html);
         Assert.DoesNotContain("wikiTabs", admin.Html);
      }
   }
}
