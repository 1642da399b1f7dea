/*
 * Drives the example site over HTTP through Browser, checking wiki and page creation, editing with
 * wiki links, categories and tags, page deletion, the wiki list and what a signed-out visitor
 * sees. Each test signs in its own Browser and works on fresh wikis named by NewName, so no test
 * depends on another's data on the shared site. The "example site" collection hands every class in
 * it one ExampleSite instance, and xUnit runs the classes of one collection one after another.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;

namespace Telerik.Wiki.Tests
{
   /// <summary>
   /// The front-end jobs, as a visitor of the example site does them.
   /// </summary>
   [Collection("example site")]
   public class FrontEndTests : SiteTests
   {
      public FrontEndTests(ExampleSite site)
         : base(site)
      {
      }

      /// <summary>
      /// Returns the inner HTML of the first content div; the lazy match stops at the first closing
      /// div, so a body holding its own div would be cut there.
      /// </summary>
      private static string PageText(Browser browser)
      {
         return Regex.Match(browser.Html, "<div class=\"content\">(.*?)</div>", RegexOptions.Singleline).Groups[1].Value;
      }

      [Fact]
      public void CreateWiki_LandsOnItsHomePage_AndTheSameNameIsRefused()
      {
         var admin = SignedIn("admin");
         string team = NewName("Team");

         string home = CreateWiki(admin, team);

         // CreateWiki returns the URL reached after redirects, so the home page is addressed by a
         // 36-character GUID path, not by the wiki's name.
         Assert.Matches("/Default/[0-9a-f-]{36}\\.aspx$", home);
         Assert.Equal("Welcome to the home page of the wiki " + team + ".", PageText(admin));

         // The browser is still on the new home page, so its createWiki form posts the taken name
         // again; the refusal shows in the element whose ID ends with nameValidator1.
         CreateWiki(admin, team);
         Assert.Equal("A wiki with this name already exists.", admin.TextOf("nameValidator1"));
      }

      [Fact]
      public void EditPage_ResolvesWikiLinks_AndAMissingPageIsCreatedFromItsLink()
      {
         var admin = SignedIn("admin");
         string team = NewName("Team");
         string home = CreateWiki(admin, team);
         admin.Get(home + "?wikimode=edit");
         admin.Post("addCategory", "categoryName", NewName("Guides"));
         // The new category is read back from the drop-down as NewName made it, "Guides" and six
         // hex digits, which \w+ matches.
         string category = Regex.Match(admin.Html, "<option value=\"(Guides\\w+)\">").Groups[1].Value;

         // NameOf turns the "_" parts into "$" parts, so "Category_categories" sets the field
         // whose name ends "$Category$categories".
         admin.Post("saveEditContent", "Editor", "See [[Set & Go]] and [[" + team + ":" + team + "|Start]].",
            "Category_categories", category, "tagsControl_tags", "alpha, beta");

         admin.Get(home);
         // A missing page is linked by its query URL, "Set & Go" form-encoded as Set+%26+Go in the
         // href, escaped as Set &amp; Go in text and title, and marked with class "new".
         string setupLink = "<a href=\"/Default.aspx?wikiname=" + team + "&wikipage=Set+%26+Go\" title=\"Set &amp; Go (page does not exist)\" class=\"new\">Set &amp; Go</a>";
         Assert.Contains("See " + setupLink + " and <a href=\"" + new Uri(home).AbsolutePath + "\" title=\"Start\">Start</a>.", admin.Html);
         Assert.Equal(category, admin.TextOf("Category2"));
         admin.Get(home + "?wikimode=edit");
         Assert.Contains("value=\"alpha, beta\"", admin.Html);

         // admin.Url already has a query, so SavePage appends "&wikimode=edit"; saving the empty
         // page creates it.
         admin.Get("/Default.aspx?wikiname=" + team + "&wikipage=Set+%26+Go");
         Assert.Contains("This page does not exist yet.", admin.Html);
         SavePage(admin, admin.Url, "Setup steps.");
         Assert.Equal("Setup steps.", PageText(admin));
         string setup = new Uri(admin.Url).AbsolutePath;

         admin.Get(home);
         Assert.Contains("See <a href=\"" + setup + "\" title=\"Set &amp; Go\">Set &amp; Go</a>", admin.Html);
      }

      [Fact]
      public void CreatePage_WithWikiAdmin_AndAnExistingPageIsRefused()
      {
         var admin = SignedIn("admin");
         string home = CreateWiki(admin, NewName("Team"));

         admin.Post("createPage", "wikiPage", "FAQ");
         Assert.NotEqual(home, admin.Url);
         Assert.Contains("<h1>FAQ</h1>", admin.Html);

         admin.Get(home);
         admin.Post("createPage", "wikiPage", "FAQ");
         Assert.Equal("A page with this name already exists in the wiki.", admin.TextOf("pageErrorMessage"));
         // Another wiki's page of the same name does not stand in the way.
         CreateWiki(admin, NewName("Team"));
         // CreateWiki left the browser on the second wiki's home page, so this createPage form
         // belongs to that wiki.
         admin.Post("createPage", "wikiPage", "FAQ");
         Assert.Contains("<h1>FAQ</h1>", admin.Html);
      }

      [Fact]
      public void NewCategory_AddsACategory_AndRefusesTheSameNameAgain()
      {
         var admin = SignedIn("admin");
         string home = CreateWiki(admin, NewName("Team"));
         string name = NewName("Howto");
         admin.Get(home + "?wikimode=edit");

         admin.Post("addCategory", "categoryName", name);
         Assert.Equal("The category has been saved.", admin.TextOf("message1"));
         Assert.Contains("<option value=\"" + name + "\">" + name + "</option>", admin.Html);

         admin.Post("addCategory", "categoryName", name);
         Assert.Equal("A category with this name already exists.", admin.TextOf("message1"));
      }

      [Fact]
      public void DeletePage_LandsOnTheWikisFirstPage()
      {
         var admin = SignedIn("admin");
         string team = NewName("Team");
         string home = CreateWiki(admin, team);
         SavePage(admin, "/Default.aspx?wikiname=" + team + "&wikipage=Setup", "Setup steps.");

         // SavePage left the browser on the saved Setup page; Post with no fields sends that
         // page's edit form as loaded, pressing deleteWiki.
         admin.Get(admin.Url + "?wikimode=edit");
         admin.Post("deleteWiki");

         Assert.Equal(home, admin.Url);
         admin.Get("/Default.aspx?wikiname=" + team + "&wikipage=Setup");
         Assert.Contains("This page does not exist yet.", admin.Html);
      }

      [Fact]
      public void WikiList_ShowsTheFirstPageOfEachWiki_AndTheNameOfAWikiWithoutPages()
      {
         var admin = SignedIn("admin");
         // The names sort first, so both wikis are on the list's first page.
         string full = NewName("0Full");
         string empty = NewName("0Empty");
         string home = CreateWiki(admin, full);
         CreateWiki(admin, empty);
         // The browser is on the empty wiki's home page, its only page, so deleting it leaves that
         // wiki with no pages.
         admin.Get(admin.Url + "?wikimode=edit");
         admin.Post("deleteWiki");

         admin.Get("/Wikis.aspx");

         Assert.Contains("<a id=\"" + Regex.Match(admin.Html, "wikiList[\\w]*fullContent1[\\w]*").Value, admin.Html);
         Assert.Matches("<a [^>]*href=\"" + new Uri(home).AbsolutePath + "\">" + full + "</a>", admin.Html);
         // A wiki without pages is linked by the query URL of a page named like the wiki, with "&"
         // escaped as &amp; in the attribute.
         Assert.Matches("<a [^>]*href=\"/Default.aspx\\?wikiname=" + empty + "&amp;wikipage=" + empty + "\">" + empty + "</a>", admin.Html);
      }

      [Fact]
      public void SignedOut_WithoutRightsForTheAnonymousRole_NeitherPageNorEditorIsShown()
      {
         // The visitor is a new Browser with no sign-in cookie, so it gets the anonymous role's
         // rights, which other tests of this collection change only inside try blocks whose
         // finally calls Grant again.
         string home = CreateWiki(SignedIn("admin"), NewName("Team"));
         var visitor = new Browser(site);

         visitor.Get(home);
         Assert.Contains("You do not have enough rights to view this page.", visitor.Html);
         Assert.DoesNotContain("Welcome", visitor.Html);

         visitor.Get(home + "?wikimode=edit");
         Assert.Contains("You do not have enough rights to edit this page.", visitor.Html);
         Assert.DoesNotContain("saveEditContent", visitor.Html);
      }
   }
}
