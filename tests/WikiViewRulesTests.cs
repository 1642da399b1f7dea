/*
 * Tests the link and mode parsing of WikiView through a subclass that exposes its protected
 * members. Each test sets HttpContext.Current to a request for Default.aspx with a given query
 * string, and Dispose clears it after each test; the assembly runs tests one at a time, so no two
 * tests share that static value.
 */
using System;
using System.IO;
using System.Web;
using Telerik.Wiki.WebControls;
using Xunit;

namespace Telerik.Wiki.Tests
{
   /// <summary>
   /// The rules of WikiView that its jobs rest on: wiki links in page text, and the page mode.
   /// </summary>
   public class WikiViewRulesTests : IDisposable
   {
      private class TestWikiView : WikiView
      {
         public string Text(string raw) { return GetWikiText(raw); }
         public string Link(string value) { return BuildWikiLink(value); }
         public void ReadMode() { SetWikiMode(); }
      }

      public void Dispose()
      {
         HttpContext.Current = null;
      }

      private static TestWikiView View(string query)
      {
         // The query string is what the mode tests vary; the links resolve SingleItemUrl
         // "~/Default.aspx" against this request to "/Default.aspx".
         HttpContext.Current = new HttpContext(new HttpRequest("Default.aspx", "http://localhost/Default.aspx", query), new HttpResponse(TextWriter.Null));
         return new TestWikiView { WikiName = "Team", SingleItemUrl = "~/Default.aspx" };
      }

      /// <summary>
      /// The expected anchor for a page that does not exist: the display text appears in the title
      /// and the body, and the class is "new".
      /// </summary>
      private static string Missing(string wiki, string page, string display)
      {
         return string.Format("<a href=\"/Default.aspx?wikiname={0}&wikipage={1}\" title=\"{2} (page does not exist)\" class=\"new\">{2}</a>", wiki, page, display);
      }

      [Fact]
      public void BuildWikiLink_ReadsPageWikiAndTitle()
      {
         var view = View(string.Empty);

         Assert.Equal(Missing("Team", "Setup", "Setup"), view.Link("Setup"));
         Assert.Equal(Missing("Docs", "Setup", "Setup"), view.Link("Docs:Setup"));
         Assert.Equal(Missing("Team", "Setup", "Start here"), view.Link("Setup|Start here"));
         Assert.Equal(Missing("Docs", "Setup", "Start here"), view.Link("Docs:Setup|Start here"));
      }

      [Fact]
      public void GetWikiText_LinksEachClosedPair_AndLeavesUnclosedBracketsAsText()
      {
         var view = View(string.Empty);

         Assert.Equal("See " + Missing("Team", "A", "A") + " and " + Missing("Team", "B", "B") + ".", view.Text("See [[A]] and [[B]]."));
         // In "[[open [[inner]] end" only the innermost closed pair becomes a link; the earlier
         // unclosed "[[" stays as text.
         Assert.Equal("[[open " + Missing("Team", "inner", "inner") + " end", view.Text("[[open [[inner]] end"));
         Assert.Equal(Missing("Team", "A", "A") + " then [[unclosed", view.Text("[[A]] then [[unclosed"));
         Assert.Equal("no links ]] here", view.Text("no links ]] here"));
         Assert.Equal(string.Empty, view.Text(null));
      }

      [Fact]
      public void SetWikiMode_TakesAKnownModeInAnyCase_AndIgnoresAnUnknownOne()
      {
         var view = View("wikimode=HISTORY");
         view.ReadMode();
         Assert.Equal(WikiView.PageMode.History, view.WikiMode);

         view = View("wikimode=bogus");
         view.WikiMode = WikiView.PageMode.Edit;
         // An unknown mode leaves the mode set before it unchanged.
         view.ReadMode();
         Assert.Equal(WikiView.PageMode.Edit, view.WikiMode);
      }
   }
}
