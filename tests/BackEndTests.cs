/*
 * Drives the example site's back-end page "/Admin.aspx" through Browser sessions signed in as
 * "admin" or "editor", plus an anonymous visitor, and checks the HTML each request returns.
 * NewWiki creates a wiki by opening the list (for a provider when one is named), following the
 * createNewButton link and posting the form, then reads the new wiki's ID from the preview URL;
 * most tests build on it and on wiki pages reached through
 * "/Default.aspx?wikiname=...&wikipage=...". Grant posts a whole provider-wide permission form for
 * one role, and every test that calls Grant with rights calls it again in a finally block with
 * none.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace Telerik.Wiki.Tests
{
   /// <summary>
   /// The back-end jobs, in the control panel of the example site's back-end page. Rights that a
   /// test grants are taken back before it ends.
   /// </summary>
   [Collection("example site")]
   public class BackEndTests : SiteTests
   {
      /// <summary>
      /// Role numbers as they appear in the permission forms' field names, such as "role2View" for
      /// the View right of Anonymous or "role1Modify" for Modify of Editors.
      /// </summary>
      internal const int Anonymous = 2, Editors = 1;
      public BackEndTests(ExampleSite site)
         : base(site)
      {
      }

      /// <summary>
      /// Returns the href of the first element whose id attribute ends with the given text and is
      /// directly followed by href, HTML-decoded so that "&amp;amp;" in a query string becomes
      /// "&amp;". When nothing matches, the unmatched group gives an empty string rather than null.
      /// </summary>
      private static string Link(Browser browser, string id)
      {
         return HttpUtility.HtmlDecode(Regex.Match(browser.Html, "id=\"[^\"]*" + id + "\" href=\"([^\"]*)\"").Groups[1].Value);
      }

      /// <summary>
      /// Creates a wiki in the new wiki view; the browser lands on its preview. Returns its ID.
      /// </summary>
      private static string NewWiki(Browser browser, string name, string description, string provider = null)
      {
         // With a provider, the list opens on that provider's wikis, so the new wiki is made
         // there, as the Intranet tests expect.
         browser.Get("/Admin.aspx" + (provider == null ? string.Empty : "?provider=" + provider));
         browser.Get(Link(browser, "createNewButton"));
         browser.Post("SaveButton1", "Name", name, "Description", description);
         // A Guid in its usual text form is 36 characters of hex digits and dashes, which the
         // pattern takes from the Param entry of the preview URL; if the URL carries no Param
         // entry, the result is an empty string.
         return Regex.Match(browser.Url, "Param=([0-9a-f-]{36})").Groups[1].Value;
      }

      /// <summary>Opens the edit tab of a wiki page.</summary>
      private static void EditTab(Browser browser, string wiki)
      {
         browser.Get("/Default.aspx?wikiname=" + wiki + "&wikipage=" + wiki);
         // The mode is appended with "?" to the URL the first request ended on, so that URL must
         // have no query string of its own.
         browser.Get(browser.Url + "?wikimode=edit");
      }

      /// <summary>Sets the rights of a role in the global permissions of a provider.</summary>
      internal static void Grant(Browser admin, int role, string provider, params string[] rights)
      {
         admin.Get("/Admin.aspx?provider=" + provider + "&view=PermissionsView");
         // Each of the five rights becomes a field name and value pair, "on" for a listed right
         // and null for the rest: Grant(admin, 2, "Wiki", "View") gives role2View with "on" and
         // role2Create, role2Modify, role2Delete and role2ChangePermissions with null, so a call
         // with no rights clears all five.
         var fields = new[] { "View", "Create", "Modify", "Delete", "ChangePermissions" }
            .SelectMany(right => new[] { "role" + role + right, rights.Contains(right) ? "on" : null }).ToArray();
         admin.Post("PermissionSet1_save", fields);
         // Checks the save went through before the caller relies on the new rights.
         Assert.Equal("The permissions have been saved.", admin.TextOf("_message"));
      }

      [Fact]
      public void NewWiki_IsPreviewedWithItsPropertiesAndHomePage_AndTheSameNameIsRefused()
      {
         var admin = SignedIn("admin");
         string docs = NewName("Docs");

         NewWiki(admin, docs, "All about the product");

         Assert.Equal(docs, admin.TextOf("wikiName"));
         Assert.Equal("All about the product", admin.TextOf("wikiDescription"));
         Assert.Equal("admin", admin.TextOf("wikiOwner"));
         // With a three-letter month the "dd MMM yyyy" form is 11 characters, so only that prefix
         // of the shown creation time is compared.
         Assert.Equal(DateTime.Now.ToString("dd MMM yyyy"), admin.TextOf("wikiCreated").Substring(0, 11));
         // The new wiki counts one item, the home page made along with it.
         Assert.Equal("1", admin.TextOf("wikiContentsCount"));

         // The same name a second time is refused by the name validator instead of creating a
         // second wiki.
         NewWiki(admin, docs, "Again");
         Assert.Equal("A wiki with this name already exists.", admin.TextOf("nameValidator"));
      }

      [Fact]
      public void WikiList_PagesTheWikis_AndShortensLongDescriptions()
      {
         var admin = SignedIn("admin");
         string prefix = NewName("A");
         // The first 50 characters are 49 'd's and an 'e'; everything after is what the list must
         // cut off, so the expected shortened text is those 50 characters followed by "&hellip;".
         string longText = new string('d', 49) + "e" + "tail beyond fifty";
         // Twelve wikis are more than the ten the list shows at once, so the list must spread them
         // over at least two pages.
         for (int i = 0; i < 12; i++)
         {
            NewWiki(admin, prefix + i.ToString("00"), i == 0 ? longText : "short");
         }

         admin.Get("/Admin.aspx");
         Assert.Equal(10, Regex.Matches(admin.Html, "_name\" href=").Count);
         // The highest page number among the pager's links, which end in page=N followed by the
         // closing quote of the href.
         int pages = Regex.Matches(admin.Html, "page=(\\d+)\">").Cast<Match>().Max(m => int.Parse(m.Groups[1].Value));
         var names = new System.Collections.Generic.List<string>();
         for (int page = 1; page <= pages; page++)
         {
            admin.Get("/Admin.aspx?page=" + page);
            // Only names of this test's prefix plus two digits are collected, so wikis of other
            // names on the same pages are not counted.
            names.AddRange(Regex.Matches(admin.Html, ">(" + prefix + "\\d\\d)<").Cast<Match>().Select(m => m.Groups[1].Value));
            // The shortened description is checked only on the list page that shows the first
            // wiki, whose description is the long one.
            if (admin.Html.Contains(">" + prefix + "00<"))
            {
               Assert.Contains(new string('d', 49) + "e&hellip;", admin.Html);
               Assert.DoesNotContain("tail beyond", admin.Html);
            }
         }
         // Sorting the collected names and comparing them with prefix00 through prefix11 proves
         // that the pages together show each wiki exactly once.
         Assert.Equal(Enumerable.Range(0, 12).Select(i => prefix + i.ToString("00")), names.OrderBy(n => n));
      }

      [Fact]
      public void EditWiki_KeepsItsOwnName_AndARenameReachesEveryPage()
      {
         var admin = SignedIn("admin");
         string docs = NewName("Docs");
         string manual = NewName("Manual");
         // The edit view is addressed by the wiki's ID, so the URL stays valid after the rename
         // below.
         string edit = "/Admin.aspx?view=WikiItemsView/WikiEditView&Param=" + NewWiki(admin, docs, "Guide");
         admin.Get("/Default.aspx?wikiname=" + docs + "&wikipage=" + docs);
         // A second page, FAQ, is added so the rename can be checked on a page besides the home
         // page.
         admin.Post("createPage", "wikiPage", "FAQ");

         admin.Get(edit);
         // Only the description changes; the wiki saves under its unchanged name instead of being
         // refused as a duplicate of itself.
         admin.Post("SaveButton1", "Description", "The guide");
         Assert.Equal("The guide", admin.TextOf("wikiDescription"));

         admin.Get(edit);
         admin.Post("SaveButton1", "Name", manual);

         Assert.Equal(manual, admin.TextOf("wikiName"));
         // The home page keeps the old wiki name as its page name; both pages answer under the new
         // wiki name and neither under the old one.
         foreach (string page in new[] { docs, "FAQ" })
         {
            admin.Get("/Default.aspx?wikiname=" + manual + "&wikipage=" + page);
            Assert.Contains("<h1>" + page + "</h1>", admin.Html);
            admin.Get("/Default.aspx?wikiname=" + docs + "&wikipage=" + page);
            Assert.Contains("This page does not exist yet.", admin.Html);
         }
      }

      [Fact]
      public void DeleteWiki_NeedsTheDeleteRight_AndTakesItsPagesAlong()
      {
         var admin = SignedIn("admin");
         // The name sorts first, so the wiki is on the list's first page.
         string doomed = NewName("0");
         NewWiki(admin, doomed, "Soon gone");
         string preview = admin.Url;
         var editor = SignedIn("editor");
         editor.Get("/Admin.aspx");
         // The id prefix of the row whose name link shows the wiki: for an id such as
         // "x_ctl03_name" the prefix is "x_ctl03".
         string row = Regex.Match(editor.Html, "id=\"([\\w]*)_name\"[^>]*>" + doomed + "</a>").Groups[1].Value;
         // ASP.NET writes client ids with '_' and names post-back targets with '$', so "x_ctl03"
         // becomes "x$ctl03$deleteButton".
         string target = row.Replace('_', '$') + "$deleteButton";
         // Without the Delete right the editor's list renders no delete button for the row.
         Assert.DoesNotContain(row + "_deleteButton", editor.Html);

         // A delete posted from a page that shows the button, as one opened before rights changed.
         admin.Get("/Admin.aspx");
         editor.Open(admin);
         editor.Post(target);
         admin.Get("/Admin.aspx");
         // The editor's delete was ignored, so the wiki is still listed.
         Assert.Contains(">" + doomed + "</a>", admin.Html);

         // The admin, whose last page is the same list, posts the same target and the wiki goes.
         admin.Post(target);
         Assert.DoesNotContain(">" + doomed + "</a>", admin.Html);
         admin.Get("/Default.aspx?wikiname=" + doomed + "&wikipage=" + doomed);
         Assert.Contains("This page does not exist yet.", admin.Html);
         // The preview URL saved on creation now finds no wiki and shows an empty name.
         admin.Get(preview);
         Assert.Equal(string.Empty, admin.TextOf("wikiName"));
      }

      [Fact]
      public void Permissions_AnonymousViewIsGrantedGlobally_AndTakenFromOneWikiByBreakingInheritance()
      {
         var admin = SignedIn("admin");
         string manual = NewName("Manual");
         string other = NewName("Other");
         string manualId = NewWiki(admin, manual, "Hidden soon");
         NewWiki(admin, other, "Stays open");
         // A browser that never signs in, so its requests are anonymous.
         var visitor = new Browser(site);
         try
         {
            // Anonymous View is granted for the whole Wiki provider, so the manual is visible
            // before its own rights change.
            Grant(admin, Anonymous, "Wiki", "View");
            visitor.Get("/Default.aspx?wikiname=" + manual + "&wikipage=" + manual);
            Assert.Contains("Welcome to the home page", visitor.Html);

            string permissions = "/Admin.aspx?view=WikiItemsView/WikiPermissionsView&Param=" + manualId;
            admin.Get(permissions);
            // The first post unchecks inheritance so the wiki holds rights of its own; the second
            // clears the anonymous View right among them.
            admin.Post("PermissionSet_save", "PermissionSet_inherit", null);
            admin.Post("PermissionSet_save", "role" + Anonymous + "View", null);

            visitor.Get("/Default.aspx?wikiname=" + manual + "&wikipage=" + manual);
            Assert.Contains("You do not have enough rights to view this page.", visitor.Html);
            // The other wiki still inherits the global right and stays visible.
            visitor.Get("/Default.aspx?wikiname=" + other + "&wikipage=" + other);
            Assert.Contains("Welcome to the home page", visitor.Html);

            var editor = SignedIn("editor");
            // For the editor the same form is read-only: its boxes are disabled and there is no
            // save button.
            editor.Get(permissions);
            Assert.Matches("<input [^>]*role" + Anonymous + "Create\"[^>]*disabled=\"disabled\"", editor.Html);
            Assert.DoesNotContain("PermissionSet_save", editor.Html);

            admin.Get(permissions);
            // Restoring inheritance gives the wiki the global anonymous View again.
            admin.Post("PermissionSet_save", "PermissionSet_inherit", "on");
            visitor.Get("/Default.aspx?wikiname=" + manual + "&wikipage=" + manual);
            Assert.Contains("Welcome to the home page", visitor.Html);
         }
         finally
         {
            // Clears Anonymous's rights in the Wiki provider whether or not the asserts passed.
            Grant(admin, Anonymous, "Wiki");
         }
      }

      [Fact]
      public void Permissions_OfAWikiOfTheSecondProvider_AreReadAndSavedThere()
      {
         var admin = SignedIn("admin");
         string id = NewWiki(admin, NewName("Intra"), "Inside", "Intranet");
         // The provider entry in the URL makes the view read and save the permissions of the
         // Intranet provider's wiki.
         string permissions = "/Admin.aspx?provider=Intranet&view=WikiItemsView/WikiPermissionsView&Param=" + id;

         admin.Get(permissions);
         admin.Post("PermissionSet_save", "PermissionSet_inherit", null);
         admin.Post("PermissionSet_save", "role" + Editors + "Modify", "on");

         // Reloading shows the saved state, inheritance off and Editors' Modify on, read back from
         // the Intranet provider.
         admin.Get(permissions);
         Assert.DoesNotMatch("<input [^>]*PermissionSet_inherit\"[^>]*checked", admin.Html);
         Assert.Matches("<input [^>]*role" + Editors + "Modify\"[^>]*checked=\"checked\"", admin.Html);
      }

      [Fact]
      public void Owner_KeepsEditingTheirWiki_AfterTheirRoleLosesItsRights()
      {
         var admin = SignedIn("admin");
         string team = NewName("Team");
         string notes = NewName("Notes");
         NewWiki(admin, team, "Not the editor's");
         var editor = SignedIn("editor");
         try
         {
            // The editor's role gets just enough rights to create a wiki, which makes the editor
            // its owner; the rights are taken back in finally before any editing.
            Grant(admin, Editors, "Wiki", "View", "Create", "Modify");
            CreateWiki(editor, notes);
         }
         finally
         {
            Grant(admin, Editors, "Wiki");
         }

         // With the role's rights gone, editing still works on the editor's own wiki, while the
         // admin's wiki refuses it.
         EditTab(editor, notes);
         editor.Post("saveEditContent", "Editor", "Still mine.");
         Assert.Contains("Still mine.", editor.Html);
         EditTab(editor, team);
         Assert.Contains("You do not have enough rights to edit this page.", editor.Html);
      }

      [Fact]
      public void ProviderSelector_SwitchesTheProvider_AndAUserGetsTheFirstProviderTheyMayView()
      {
         var admin = SignedIn("admin");
         string intranet = NewName("Intra");
         NewWiki(admin, intranet, "Inside", "Intranet");
         admin.Get("/Admin.aspx");
         // Without a provider entry the admin's list opens on the Wiki provider, which does not
         // hold the Intranet wiki.
         Assert.Contains("<li class=\"selected\">Wiki</li>", admin.Html);
         Assert.DoesNotContain(">" + intranet + "</a>", admin.Html);
         admin.Get("/Admin.aspx?provider=Intranet");
         Assert.Contains("<li class=\"selected\">Intranet</li>", admin.Html);
         Assert.Contains(">" + intranet + "</a>", admin.Html);

         try
         {
            // With View only in Intranet, the editor opening the list without a provider lands on
            // Intranet, the first provider they may view.
            Grant(admin, Editors, "Intranet", "View");
            var editor = SignedIn("editor");
            editor.Get("/Admin.aspx");
            Assert.Contains("<li class=\"selected\">Intranet</li>", editor.Html);
         }
         finally
         {
            Grant(admin, Editors, "Intranet");
         }
      }

      [Fact]
      public void CategoriesAndTagsViews_ListWhatTheFrontEndAdded()
      {
         var admin = SignedIn("admin");
         string category = NewName("Cat");
         string tag = NewName("tag");
         string team = NewName("Team");
         NewWiki(admin, team, "Tagged");
         // The category and tag are added on the wiki page's edit tab in the front end; the
         // back-end views must then list them.
         EditTab(admin, team);
         admin.Post("addCategory", "categoryName", category);
         admin.Post("saveEditContent", "tagsControl_tags", tag);

         admin.Get("/Admin.aspx?view=WikiCategoriesView");
         Assert.Contains("<li>" + category + "</li>", admin.Html);
         admin.Get("/Admin.aspx?view=WikiTagsView");
         Assert.Contains("<li>" + tag + "</li>", admin.Html);
      }
  
      [Fact]
      public void CommentsView_OffersEditingOnlyWithTheModifyAndDeleteRights()
      {
         var admin = SignedIn("admin");
         string team = NewName("Team");
         string text = NewName("Comment");
         NewWiki(admin, team, "Commented");
         admin.Get("/Default.aspx?wikiname=" + team + "&wikipage=" + team);
         // The comments mode of the wiki page, where a comment is posted as admin.
         admin.Get(admin.Url + "?wikimode=comments");
         admin.Post("submitComment", "commentTxt", text);
         // Marks of the editing controls: edit and delete links, the bulk actions, spam reporting
         // and hiding.
         var controls = new[] { ">Edit</a>", ">Delete</a>", "deleteBulk", "makeVisibleBulk", "hideBulk", "reportAsSpam", "emHide" };

         admin.Get("/Admin.aspx?view=WikiCommentsView");
         // The line shows author, text and, in parentheses, the wiki page the comment is on.
         Assert.Matches("<strong>admin</strong>: " + text + "\\s*\\(on <span[^>]*>" + team + "</span>\\)", admin.Html);
         Assert.All(controls, control => Assert.Contains(control, admin.Html));

         var editor = SignedIn("editor");
         try
         {
            // With View only, the editor sees the comment but none of the controls, which need
            // Modify and Delete.
            Grant(admin, Editors, "Wiki", "View");
            editor.Get("/Admin.aspx?view=WikiCommentsView");
            Assert.Contains(text, editor.Html);
            Assert.All(controls, control => Assert.DoesNotContain(control, editor.Html));
         }
         finally
         {
            Grant(admin, Editors, "Wiki");
         }
      }
   }
}
