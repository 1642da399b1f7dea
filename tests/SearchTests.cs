/*
 * Exercises searching on the shared example site: building the "WikiPages" index on the admin
 * page, keyword, tag, field and category searches on the search page, suggestions from the search
 * box and the search tab of a page. Each test makes its own wiki with WikiWithPages and unique
 * words from NewName, so hits from other tests' pages do not match. Results are read as "text
 * href" strings from a list by its class.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace Telerik.Wiki.Tests
{
   /// <summary>
   /// Searching the wikis of the example site: the index made in the back end, the search page
   /// and the search tab of a wiki page. The search page uses the index "WikiPages".
   /// </summary>
   [Collection("example site")]
   public class SearchTests : SiteTests
   {
      public SearchTests(ExampleSite site)
         : base(site)
      {
      }

      /// <summary>Creates a wiki and saves its pages with these texts; returns the wiki's name.</summary>
      private static string WikiWithPages(Browser admin, string tags, params string[] texts)
      {
         // Pages are named Page0, Page1 and so on, each saved through its query URL with the same
         // tags.
         string wiki = NewName("W");
         for (int i = 0; i < texts.Length; i++)
         {
            SavePage(admin, "/Default.aspx?wikiname=" + wiki + "&wikipage=Page" + i, texts[i], "tagsControl_tags", tags);
         }
         return wiki;
      }

      internal static void BuildIndex(Browser admin, string url)
      {
         admin.Get("/Admin.aspx");
         admin.Post("newWikiIndex_create", "newWikiIndex_name", "WikiPages", "singleWikiUrl", url);
         // The Build button is pressed by the name of the input whose value is "Build WikiPages",
         // read from the page.
         admin.Post(Regex.Match(admin.Html, "name=\"([^\"]*)\" value=\"Build WikiPages\"").Groups[1].Value);
      }

      private static string[] Links(Browser browser, string list)
      {
         // Page names hold no space, so Split(' ') gives the name at [0] and the href at [1].
         return Regex.Matches(Regex.Match(browser.Html, "<ul class=\"" + list + "\">(.*?)</ul>", RegexOptions.Singleline).Value, "<a [^>]*href=\"([^\"]*)\"[^>]*>([^<]*)</a>")
            .Cast<Match>().Select(m => m.Groups[2].Value + " " + m.Groups[1].Value).ToArray();
      }

      [Fact]
      public void Index_IsMadeWithItsSettings_Built_AndAnswersKeywordSearches()
      {
         var admin = SignedIn("admin");
         string word = NewName("zebra");
         // The word is on Page0 and Page2 only; Page1 must not be a hit.
         string wiki = WikiWithPages(admin, string.Empty, "A " + word + " here.", "Nothing.", "Another " + word + ".");

         BuildIndex(admin, "~/Default.aspx");
         Assert.Equal("~/Default.aspx", admin.TextOf("resultsPageUrl"));

         admin.Get("/Search.aspx");
         admin.Post("searchButton", "searchWords", word);
         // The search posts back and redirects to a URL carrying the index and the words.
         Assert.EndsWith("/Search.aspx?IndexCatalogue=WikiPages&SearchQuery=" + word, admin.Url);
         var hits = Links(admin, "searchResults");
         Assert.Equal(new[] { "Page0", "Page2" }, hits.Select(h => h.Split(' ')[0]).OrderBy(n => n));
         // Hits link to the pages' GUID paths, not to their query URLs.
         Assert.All(hits, hit => Assert.Matches(" /Default/[0-9a-f-]{36}\\.aspx$", hit));
         admin.Get(hits[0].Split(' ')[1]);
         Assert.Contains(word, admin.Html);

         admin.Get("/Search.aspx?IndexCatalogue=WikiPages&SearchQuery=" + NewName("absent"));
         Assert.Empty(Links(admin, "searchResults"));
      }

      [Fact]
      public void Index_WithoutAPageUrl_IsRefused()
      {
         var admin = SignedIn("admin");
         admin.Get("/Admin.aspx");

         admin.Post("newWikiIndex_create", "newWikiIndex_name", "NoUrl", "singleWikiUrl", string.Empty);

         Assert.StartsWith("The index was refused", admin.TextOf("indexMessage"));
         Assert.DoesNotContain("<h3>NoUrl</h3>", admin.Html);
      }

      [Fact]
      public void TagSearch_ShowsTheTagsPages_AndAnUnknownTagBecomesAFilter()
      {
         var admin = SignedIn("admin");
         string tag = NewName("tag");
         WikiWithPages(admin, tag, "Tagged one.", "Tagged two.");
         admin.Get("/Search.aspx");

         // Tag is chosen in the searchField list and the tag typed into the searchWordsList combo;
         // a known tag is looked up by its ID.
         admin.Post("searchButton", "searchField", "Tag", "searchWordsList", tag);
         Assert.Matches("/Search.aspx\\?CntTagID=[0-9a-f-]{36}$", admin.Url);
         Assert.Equal("Pages tagged \"" + tag + "\"", admin.TextOf("ContentViewResultStats"));
         Assert.Equal(new[] { "Page0", "Page1" }, Regex.Matches(admin.Html, "fullContent1[^>]*>([^<]*)</a>").Cast<Match>().Select(m => m.Groups[1].Value));

         // An unknown tag becomes a filter expression, "&" encoded as %26, with the stats in
         // ResultsStats.
         admin.Post("searchButton", "searchField", "Tag", "searchWordsList", "R&D");
         Assert.EndsWith("/Search.aspx?filterexpression=Tag:R%26D", admin.Url);
         Assert.Equal("Pages tagged \"R&D\"", admin.TextOf("ResultsStats"));
      }

      [Fact]
      public void FieldSearch_ListsMatchingPages_PagedByTen()
      {
         var admin = SignedIn("admin");
         string wiki = WikiWithPages(admin, string.Empty, Enumerable.Range(0, 12).Select(i => "Text " + i).ToArray());
         admin.Get("/Search.aspx");

         admin.Post("searchButton", "searchField", "Wiki", "searchWordsList", wiki);
         Assert.Equal("12 pages found for \"" + wiki + "\"", admin.TextOf("ResultsStats"));
         var first = Links(admin, "wikiResults");
         Assert.Equal(10, first.Length);

         // The pager link's UniqueID contains "$", so Post sends it as __EVENTTARGET; page 2 holds
         // the last 2 of the 12.
         admin.Post(Regex.Match(admin.Html, "[\\w$]*pager1\\$page2").Value);
         var second = Links(admin, "wikiResults");
         Assert.Equal(2, second.Length);
         Assert.Equal(12, first.Concat(second).Distinct().Count());

         // Only Page11 contains "Page11", since Page1 is shorter.
         admin.Post("searchButton", "searchField", "Name", "searchWords", "Page11");
         Assert.Equal("1 pages found for \"Page11\"", admin.TextOf("ResultsStats"));
         Assert.Equal("Page11", Links(admin, "wikiResults").Single().Split(' ')[0]);

         string category = NewName("Cat");
         admin.Get("/Default.aspx?wikiname=" + wiki + "&wikipage=Page3");
         admin.Get(admin.Url + "?wikimode=edit");
         admin.Post("addCategory", "categoryName", category);
         // The category is added on Page3's edit tab, then chosen and saved; the editor text is
         // posted back as loaded.
         admin.Post("saveEditContent", "Category_categories", category);
         admin.Get("/Search.aspx");
         admin.Post("searchButton", "searchField", "Category", "searchWordsList", category);
         Assert.Equal("Pages in the category \"" + category + "\"", admin.TextOf("ResultsStats"));
         Assert.Equal("Page3", Links(admin, "wikiResults").Single().Split(' ')[0]);
      }

      [Fact]
      public void SearchBox_SuggestsTagsCategoriesAndWikis()
      {
         var admin = SignedIn("admin");
         string prefix = NewName("sg");
         WikiWithPages(admin, string.Join(",", Enumerable.Range(0, 12).Select(i => prefix + i)), "Suggested.");
         admin.Get(admin.Url + "?wikimode=edit");
         admin.Post("addCategory", "categoryName", prefix + "Cat");
         admin.Get("/Search.aspx");
         string combo = Regex.Match(admin.Html, "name=\"([^\"]*searchWordsList)\"").Groups[1].Value;

         // Asks the suggestion endpoint for the combo's items for a field and text, answered as
         // lines.
         string Suggest(string field, string text)
         {
            return admin.Get("/Search.aspx?comboRequest=" + HttpUtility.UrlEncode(combo) + "&text=" + text + "&context[searchField]=" + field);
         }

         // An upper-case prefix still matches, and of the 12 tags 10 come back.
         var tags = Suggest("Tag", prefix.ToUpperInvariant()).Split('\n');
         Assert.Equal(10, tags.Length);
         Assert.All(tags, t => Assert.StartsWith(prefix, t));
         Assert.Equal(string.Empty, Suggest("Tag", "zz" + prefix));
         Assert.Equal(prefix + "Cat", Suggest("Category", prefix));
         string wiki = WikiWithPages(admin, string.Empty, "One page.");
         Assert.Equal(wiki, Suggest("Wiki", wiki));
      }

      [Fact]
      public void EmptySearch_GoesBackToTheResultsPageWithoutSearchKeys()
      {
         var admin = SignedIn("admin");
         // The start URL carries search keys and an extra keep=1; an empty search drops all of
         // them.
         admin.Get("/Search.aspx?IndexCatalogue=WikiPages&SearchQuery=word&keep=1");

         admin.Post("searchButton", "searchWords", string.Empty);

         Assert.EndsWith("/Search.aspx", admin.Url);
      }

      [Fact]
      public void SearchTab_OfAWikiPage_SearchesTheSameWay()
      {
         var admin = SignedIn("admin");
         string word = NewName("lion");
         string wiki = WikiWithPages(admin, string.Empty, "The " + word + ".");
         BuildIndex(admin, "~/Default.aspx");
         admin.Get("/Default.aspx?wikiname=" + wiki + "&wikipage=Page0");
         string page = admin.Url;

         admin.Get(page + "?wikimode=search");
         admin.Post("searchButton", "searchWords", word);

         // The search tab keeps wikimode=search and adds the search keys, finding only this page.
         Assert.Equal(page + "?wikimode=search&IndexCatalogue=WikiPages&SearchQuery=" + word, admin.Url);
         Assert.Equal(new[] { "Page0 " + new Uri(page).AbsolutePath }, Links(admin, "searchResults"));
      }
   }
}
