using System;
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
      private class TestSearchBox : WikiSearchBox
      {
         public IMetaSearchInfo[] Parse(string query)
         {
            ParseFilterQuery(query);
            return initialMetaSearchInfo;
         }

         public string Keyword(string query) { return BuildKeywordQuery(query); }
         public string TagQuery(string tag) { return BuildTagQuery(tag); }
         public IEnumerable<string> Tags(string text) { return GetTags(text).Cast<ITag>().Select(t => t.TagName); }
         public IEnumerable<string> Categories(string text) { return GetCategories(text).Cast<ICategory>().Select(c => c.CategoryName); }
      }

      private class TestIndexProvider : WikiIndexProvider
      {
         public string Url(IContent content) { return GetItemUrl(content, null, CultureInfo.InvariantCulture); }
      }

      private static readonly ContentManager Content = new ContentManager("Wiki");

      private static string Unique(string prefix)
      {
         return prefix + Guid.NewGuid().ToString("N").Substring(0, 6);
      }

      [Fact]
      public void ParseFilterQuery_SkipsPartsWithoutValues_AndMatchesUnknownFieldsAsText()
      {
         var criteria = new TestSearchBox().Parse("Tag:wiki;noColon;Name:;;Title:a:b;Name:home");

         Assert.Equal(new[] { "Tag wiki StartsWith", "Title a Contains", "Name home Contains" },
            criteria.Select(c => c.Key + " " + c.Value + " " + c.Condition));
         Assert.Empty(new TestSearchBox().Parse(";;noColon;Name:"));
      }

      [Fact]
      public void Suggestions_MatchTagAndCategoryNamesByTheirStart()
      {
         string prefix = Unique("wi");
         var page = Content.CreateContent("text/html");
         Content.SaveContent(page);
         Content.SaveTags(page.ID, new List<string> { prefix + "Ki", "New" + prefix, prefix.ToUpperInvariant() + "X" });
         foreach (string name in new[] { prefix + "Cat", "Top" + prefix })
         {
            ICategory category = Content.CreateCategory();
            category.CategoryName = name;
            Content.SaveCategory(category);
         }
         var box = new TestSearchBox();

         Assert.Equal(new[] { prefix + "Ki", prefix.ToUpperInvariant() + "X" }, box.Tags(prefix).OrderBy(t => t, StringComparer.OrdinalIgnoreCase));
         Assert.Equal(new[] { prefix + "Cat" }, box.Categories(prefix));
         Assert.Contains("New" + prefix, box.Tags(string.Empty).Concat(box.Tags("New")));
      }

      [Fact]
      public void WikiIndex_LinksPagesThroughThePageUrlWithoutItsExtension()
      {
         var page = Content.CreateContent("text/html");
         var provider = new TestIndexProvider();

         provider.Initialize(new Dictionary<string, string> { { "WikiPageUrl", "~/wiki.aspx" }, { "WikiProvider", "Wiki" } });
         Assert.Equal("~/wiki/" + page.ID + ".aspx", provider.Url(page));

         Assert.Throws<ArgumentException>(() => new TestIndexProvider().Initialize(new Dictionary<string, string> { { "WikiPageUrl", string.Empty } }));
      }
   }
}
