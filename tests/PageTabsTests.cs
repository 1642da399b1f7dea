/*
 * Checks the comments and history tabs of wiki pages on the shared example site, each test working
 * on a page of a new wiki made by SavedPage. Tests that need another role's rights call
 * BackEndTests.Grant and undo it in a finally block, so a failing assertion still runs the second
 * Grant before the next test of the collection.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Telerik.Wiki.Tests
{
   /// <summary>
   /// The comments and history tabs of a wiki page in the example site.
   /// </summary>
   [Collection("example site")]
   public class PageTabsTests : SiteTests
   {
      public PageTabsTests(ExampleSite site)
         : base(site)
      {
      }

      /// <summary>Creates the page "Team" of a new wiki by saving it, then saves it again with each further text.</summary>
      private static string SavedPage(Browser admin, params string[] texts)
      {
         // The first save creates the page in a wiki named NewName("Team"); later saves reuse the
         // URL it returns, adding one version each.
         string page = SavePage(admin, "/Default.aspx?wikiname=" + NewName("Team") + "&wikipage=Team", texts[0]);
         foreach (string text in texts.Skip(1))
         {
            SavePage(admin, page, text);
         }
         return page;
      }

      private static string[] Comments(Browser browser)
      {
         // Each comment is read as "author: text", e.g. "admin: Looks good", in page order.
         return Regex.Matches(browser.Html, "<li><strong>([^<]*)</strong>: ([^<]*)</li>").Cast<Match>()
            .Select(m => m.Groups[1].Value + ": " + m.Groups[2].Value).ToArray();
      }

      [Fact]
      public void Comments_OfASignedInUserAndOfAVisitor_ShowUnderTheirNames()
      {
         var admin = SignedIn("admin");
         string page = SavedPage(admin, "Team page");
         var visitor = new Browser(site);
         try
         {
            admin.Get(page + "?wikimode=comments");
            // For a signed-in user the comments tab shows the user's name itself; the visitor
            // below types one into authorTxt.
            Assert.Equal("admin", admin.TextOf("authorTxt2"));
            admin.Post("submitComment", "commentTxt", "Looks good");

            // The visitor can only open the page once the anonymous role may view the wiki.
            BackEndTests.Grant(admin, BackEndTests.Anonymous, "Wiki", "View");
            visitor.Get(page + "?wikimode=comments");
            visitor.Post("submitComment", "authorTxt", "Visitor", "commentTxt", "Thanks");

            Assert.Equal(new[] { "admin: Looks good", "Visitor: Thanks" }, Comments(visitor));
         }
         finally
         {
            BackEndTests.Grant(admin, BackEndTests.Anonymous, "Wiki");
         }
      }

      [Fact]
      public void History_ListsEachSave_AndComparesTwoTickedVersions()
      {
         var admin = SignedIn("admin");
         string page = SavedPage(admin, "alpha beta gamma", "alpha delta gamma", "alpha delta gamma epsilon");

         admin.Get(page + "?wikimode=history");
         Assert.Equal(new[] { "1", "2", "3" }, Regex.Matches(admin.Html, "<tr>\\s*<td>(\\d+)</td>").Cast<Match>().Select(m => m.Groups[1].Value));

         // NameOf maps "ctl02_compareVersion" to the box of the row whose name ends
         // "$ctl02$compareVersion"; by the assertion that row is version 1 and ctl04 version 3.
         admin.Post("compare", "ctl02_compareVersion", "on", "ctl04_compareVersion", "on");
         Assert.Equal("Comparing version 1 with version 3", admin.TextOf("versionsCompared"));
         Assert.Equal("alpha <del>beta</del><ins>delta</ins> gamma<ins> epsilon</ins>", Regex.Match(admin.Html, "class=\"diff\">\\s*(.*?)\\s*</div>", RegexOptions.Singleline).Groups[1].Value);

         // A null value drops a box from the posted form, so only ctl03 stays ticked; with one
         // version ticked the heading is empty and no diff is shown.
         admin.Post("compare", "ctl02_compareVersion", null, "ctl03_compareVersion", "on", "ctl04_compareVersion", null);
         Assert.Equal(string.Empty, admin.TextOf("versionsCompared"));
         Assert.DoesNotContain("class=\"diff\"", admin.Html);
      }

      [Fact]
      public void Rollback_RestoresAVersion_AndIsOfferedOnlyWithTheDeleteRight()
      {
         var admin = SignedIn("admin");
         string page = SavedPage(admin, "first text", "second text");
         var editor = SignedIn("editor");
         try
         {
            // Editors get View and Modify but not Delete, so the history offers comparing but no
            // rollback.
            BackEndTests.Grant(admin, BackEndTests.Editors, "Wiki", "View", "Modify");
            editor.Get(page + "?wikimode=history");
            Assert.Contains("compareVersion", editor.Html);
            Assert.DoesNotContain("rollback", editor.Html);
         }
         finally
         {
            BackEndTests.Grant(admin, BackEndTests.Editors, "Wiki");
         }

         admin.Get(page + "?wikimode=history");
         // The rollback link's UniqueID contains "$", so Post sends it as __EVENTTARGET; the ctl02
         // row is version 1, whose "first text" comes back.
         admin.Post(Regex.Match(admin.Html, "wikiView[\\w$]*ctl02\\$rollback").Value);
         admin.Get(page);
         Assert.Contains("<div class=\"content\">first text</div>", admin.Html);
      }
   }
}
