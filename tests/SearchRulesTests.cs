/*
 * Reaches protected members of the search box and the wiki index provider through small subclasses
 * and checks them without the site: parsing filter expressions, tag suggestions and page URLs.
 * Content is one shared ContentManager on the "Wiki" provider.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telerik.Cms.Engine;
using Telerik.Wiki.WebControls.Search;
using Xunit;

namespace Telerik.Wiki.Tests
{
   /// <summary>
   /// The rules the search jobs rest on: filter expressions, the queries the search box builds,
   /// its suggestions, and the URLs the wiki index gives its pages.
   /// </summary>
   public class SearchRulesTests
   {
      /// <summary>
      /// Exposes ParseFilterQuery, which fills initialMetaSearchInfo, and GetTags as plain tag
      /// names.
      /// </summary>
      private class TestSearchBox : WikiSearchBox
      {
         public IMetaSearchInfo[] Parse(string query)
         {
            ParseFilterQuery(query);
            return initialMetaSearchInfo;
         }

         public IEnumerable<string> Tags(string text) { return GetTags(text).Cast<ITag>().Select(t => t.TagName); }
      }

      private class TestIndexProvider : WikiIndexProvider
      {
         public string Url(IContent content) { return GetItemUrl(content, null, CultureInfo.InvariantCulture); }
      }

      private static readonly ContentManager Content = new ContentManager("Wiki");

      [Fact]
      public void ParseFilterQuery_SkipsPartsWithoutValues_AndMatchesUnknownFieldsAsText()
      {
         // Parts split at ";"; those without a colon or value drop out, "Title:a:b" keeps "a", Tag
         // gets StartsWith and the others Contains.
         var criteria = new TestSearchBox().Parse("Tag:wiki;noColon;Name:;;Title:a:b;Name:home");

         Assert.Equal(new[] { "Tag wiki StartsWith", "Title a Contains", "Name home Contains" },
            criteria.Select(c => c.Key + " " + c.Value + " " + c.Condition));
         Assert.Empty(new TestSearchBox().Parse(";;noColon;Name:"));
      }

      [Fact]
      public void Suggestions_WithoutText_ListEveryTag()
      {
         string tag = SiteTests.NewName("tag");
         var page = Content.CreateContent("text/html");
         Content.SaveContent(page);
         Content.SaveTags(page.ID, new List<string> { tag });

         // An empty text lists every tag, so the new tag is among them.
         Assert.Contains(tag, new TestSearchBox().Tags(string.Empty));
      }

      [Fact]
      public void WikiIndex_LinksPagesThroughThePageUrlWithoutItsExtension()
      {
         var page = Content.CreateContent("text/html");
         var provider = new TestIndexProvider();

         provider.Initialize(new Dictionary<string, string> { { "WikiPageUrl", "~/wiki.aspx" }, { "WikiProvider", "Wiki" } });
         // The page URL loses ".aspx" and gains the content ID: "~/wiki.aspx" gives
         // "~/wiki/{ID}.aspx".
         Assert.Equal("~/wiki/" + page.ID + ".aspx", provider.Url(page));
      }
   }
}
