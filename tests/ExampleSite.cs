using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Xunit;

namespace Telerik.Wiki.Tests
{
   /// <summary>
   /// Starts the example site with example/run, on a port of its own, and stops what it started.
   /// </summary>
   public sealed class ExampleSite : IDisposable
   {
      private readonly Process process;

      public ExampleSite()
      {
         string root = AppDomain.CurrentDomain.BaseDirectory;
         while (!File.Exists(Path.Combine(root, "example", "run")))
         {
            root = Path.GetDirectoryName(root.TrimEnd('/'));
         }
         int port = 18000 + new Random().Next(1000);
         BaseUrl = "http://127.0.0.1:" + port;
         var start = new ProcessStartInfo("bash", Path.Combine(root, "example", "run"))
         {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
         };
         start.EnvironmentVariables["PORT"] = port.ToString();
         process = Process.Start(start);
         process.OutputDataReceived += (s, e) => { };
         process.ErrorDataReceived += (s, e) => { };
         process.BeginOutputReadLine();
         process.BeginErrorReadLine();

         for (DateTime end = DateTime.Now.AddMinutes(3); ; Thread.Sleep(500))
         {
            try
            {
               if (new Browser(this).Get("/Login.aspx").Contains("<form"))
               {
                  return;
               }
            }
            catch (Exception) when (DateTime.Now < end && !process.HasExited)
            {
            }
         }
      }

      public string BaseUrl { get; private set; }

      public void Dispose()
      {
         Process.Start("kill", "-TERM " + process.Id).WaitForExit();
         process.WaitForExit(30000);
      }
   }

   [CollectionDefinition("example site")]
   public class ExampleSiteCollection : ICollectionFixture<ExampleSite>
   {
   }

   /// <summary>Tests that visit the example site.</summary>
   public abstract class SiteTests
   {
      protected readonly ExampleSite site;

      protected SiteTests(ExampleSite site)
      {
         this.site = site;
      }

      protected Browser SignedIn(string user)
      {
         var browser = new Browser(site);
         browser.SignIn(user);
         return browser;
      }

      internal static string NewName(string prefix)
      {
         return prefix + Guid.NewGuid().ToString("N").Substring(0, 6);
      }

      /// <summary>Creates a wiki with WikiAdmin and returns the URL of its home page.</summary>
      protected static string CreateWiki(Browser browser, string name)
      {
         browser.Get("/Default.aspx");
         browser.Post("createWiki", "wikiName", name);
         return browser.Url;
      }

      /// <summary>Saves a page with the text and further fields in its edit tab; returns the page's URL.</summary>
      protected static string SavePage(Browser browser, string pageUrl, string text, params string[] fields)
      {
         browser.Get(pageUrl + (pageUrl.Contains("?") ? "&" : "?") + "wikimode=edit");
         browser.Post("saveEditContent", new[] { "Editor", text }.Concat(fields).ToArray());
         return browser.Url;
      }
   }

   /// <summary>
   /// A visitor of the example site: follows redirects, keeps its sign-in cookie and posts the
   /// page's form as a browser does when a button is pressed.
   /// </summary>
   public class Browser
   {
      private readonly HttpClient client;
      private readonly ExampleSite site;

      public Browser(ExampleSite site)
      {
         this.site = site;
         client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
      }

      public string Url { get; private set; }

      public string Html { get; private set; }

      public string Get(string url)
      {
         return Send(new HttpRequestMessage(HttpMethod.Get, new Uri(new Uri(site.BaseUrl), url)));
      }

      /// <summary>
      /// Posts the form with the fields whose IDs end as given, pressing the button whose ID ends
      /// so, or following the postback link of the control whose UniqueID is given.
      /// </summary>
      public string Post(string button, params string[] idsAndValues)
      {
         var form = new Dictionary<string, string>();
         foreach (Match input in Regex.Matches(Html, "<input ([^>]*)>"))
         {
            string type = Attribute(input.Value, "type");
            if ((type == "hidden" || type == "text" || type == "password") || ((type == "checkbox" || type == "radio") && input.Value.Contains("checked")))
            {
               form[Attribute(input.Value, "name")] = HttpUtility.HtmlDecode(Attribute(input.Value, "value") ?? (type == "checkbox" ? "on" : string.Empty));
            }
         }
         foreach (Match select in Regex.Matches(Html, "<select ([^>]*)>(.*?)</select>", RegexOptions.Singleline))
         {
            // A browser posts the selected option; a drop-down list with none selected posts
            // its first one, a list box nothing.
            Match selected = Regex.Match(select.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
            if (!selected.Success && Attribute(select.Groups[1].Value, "size") == null)
            {
               selected = Regex.Match(select.Groups[2].Value, "<option value=\"([^\"]*)\"");
            }
            if (selected.Success)
            {
               form[Attribute(select.Groups[1].Value, "name")] = HttpUtility.HtmlDecode(selected.Groups[1].Value);
            }
         }
         foreach (Match area in Regex.Matches(Html, "<textarea [^>]*name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
         {
            form[area.Groups[1].Value] = HttpUtility.HtmlDecode(area.Groups[2].Value);
         }
         for (int i = 0; i < idsAndValues.Length; i += 2)
         {
            // A null value leaves the field out, as an unticked check box is left out.
            if (idsAndValues[i + 1] == null)
            {
               form.Remove(NameOf(idsAndValues[i]));
            }
            else
            {
               form[NameOf(idsAndValues[i])] = idsAndValues[i + 1];
            }
         }
         if (button == null)
         {
            // A post with no button, as a change that posts back on its own sends.
         }
         else if (button.Contains("$"))
         {
            form["__EVENTTARGET"] = button;
         }
         else
         {
            form[NameOf(button)] = "x";
         }
         string action = HttpUtility.HtmlDecode(Regex.Match(Html, "<form [^>]*action=\"([^\"]*)\"").Groups[1].Value);
         return Send(new HttpRequestMessage(HttpMethod.Post, new Uri(new Uri(Url), action)) { Content = new FormUrlEncodedContent(form) });
      }

      /// <summary>Takes over the page another visitor has open, as if it were open here.</summary>
      public void Open(Browser other)
      {
         Url = other.Url;
         Html = other.Html;
      }

      public void SignIn(string user)
      {
         Get("/Login.aspx");
         Post("LoginButton", "UserName", user, "Password", user);
      }

      public string TextOf(string id)
      {
         Match element = Regex.Match(Html, "<(\\w+) [^>]*id=\"[^\"]*" + id + "\"[^>]*>(.*?)</\\1>", RegexOptions.Singleline);
         return element.Success ? HttpUtility.HtmlDecode(Regex.Replace(element.Groups[2].Value, "<[^>]+>", string.Empty)).Trim() : null;
      }

      /// <summary>The name of the field whose ID ends so: its name ends with the same parts.</summary>
      private string NameOf(string id)
      {
         string suffix = id.Replace('_', '$');
         foreach (Match input in Regex.Matches(Html, "<(input|textarea|select) [^>]*>"))
         {
            string name = Attribute(input.Value, "name");
            if (name == suffix || (name != null && name.EndsWith("$" + suffix)))
            {
               return name;
            }
         }
         Assert.True(false, "no field " + id + " on " + Url);
         return null;
      }

      private static string Attribute(string element, string name)
      {
         Match value = Regex.Match(element, "\\b" + name + "=\"([^\"]*)\"");
         return value.Success ? value.Groups[1].Value : null;
      }

      private string Send(HttpRequestMessage request)
      {
         HttpResponseMessage response = client.SendAsync(request).Result;
         Url = response.RequestMessage.RequestUri.ToString();
         Html = response.Content.ReadAsStringAsync().Result;
         Assert.True(response.IsSuccessStatusCode, Url + ": " + (int)response.StatusCode + " " + Regex.Replace(Html, "<[^>]+>", " "));
         return Html;
      }
   }
}
