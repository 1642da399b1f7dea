/*
 * Search indexing for wiki pages. WikiIndexProvider configures itself from the required
 * "WikiPageUrl" setting and the optional "WikiProvider" setting, and creates a WikiIndexerInfo for
 * each page. That indexer info adds the page's "Name" metadata to the indexed metadata as a Title
 * element. When no single-item URL is given, item URLs fall back to the configured wiki page URL
 * without its extension.
 */
using System;
using System.Collections.Generic;
using Telerik.Cms.Engine;
using Telerik.Framework.Search;
using Telerik.Search;
using Telerik.Wiki.Resources;
using Telerik.Wiki.Configuration;
using System.Globalization;
using Telerik.Cms.Search;
using Telerik.Cms;
using Telerik.Security;
using System.Web;
using Telerik.Security.Configuration;
using System.Collections;
using Telerik.Wiki.WebControls;

namespace Telerik.Wiki
{
	/// <summary/>
    public class WikiIndexerInfo : ContentIndexerInfo
    {
        /// <summary/>
        public WikiIndexerInfo(string path, IContent content, string[] metaFields, CultureInfo cult)
            : base(path, content, metaFields, cult) {
        }

        /// <summary/>
		protected override string GetMetaData() {
			string metaData = base.GetMetaData();
			// For example, base metadata M and a page named "Home" give "M<Title>Home</Title>".
			return string.Format("{0}<Title>{1}</Title>", metaData, content.GetMetaData("Name"));
        }
    }
	/// <summary>
	/// Provides indexing of wikis.
	/// </summary>
	public class WikiIndexProvider : ContentIndexProvider {
		/// <summary/>
		public override string Name {
			get {
				return "WikiIndex";
			}
		}

		/// <summary/>
		public override string Description {
			get {
				return "Provides indexing of wikis";
			}
		}

		private string wikiProvider;
		/// <summary/>
		protected override string GetDefaultContentProvider() {
			// The configured "WikiProvider" setting wins; otherwise the default content provider
			// from the wiki configuration is used.
			if (!string.IsNullOrEmpty(wikiProvider))
				return wikiProvider;
			return ConfigHelper.Handler.DefaultContentProvider;
		}

		/// <summary/>
		public override string FilterExpression {
			get {
				return string.Empty;
			}
		}

		private string wikiPageUrl;
		/// <summary/>
		protected override string GetItemUrl(IContent contentItem, string singleItemUrl, CultureInfo culture) {
			// The field is overwritten with the text before its first '.', so "wiki/page.aspx"
			// becomes "wiki/page", and later calls reuse that shortened value.
			if (string.IsNullOrEmpty(singleItemUrl)) {
				//Removes the file extensions if any
				int index = wikiPageUrl.IndexOf('.');
				if (index != -1) {
					wikiPageUrl = wikiPageUrl.Substring(0, index);
				}
				singleItemUrl = wikiPageUrl;
			}
			return base.GetItemUrl(contentItem, singleItemUrl, culture);
		}

		/// <summary/>
		protected override IIndexerInfo GetIndexerInfo(string path, IContent content, CultureInfo cult) {
			return new WikiIndexerInfo(path, content, MetaFields, cult);
		}

		/// <summary/>
		public override void Initialize(IDictionary<string, string> settings) {
			// The indexer reads "WikiPageUrl" with the dictionary indexer, which throws
			// KeyNotFoundException when the setting is absent; an empty value throws
			// ArgumentException below.
			this.wikiPageUrl = settings["WikiPageUrl"];
			// A missing "WikiProvider" leaves wikiProvider null, so GetDefaultContentProvider
			// falls back to the configured default.
			settings.TryGetValue("WikiProvider", out wikiProvider);

            if (string.IsNullOrEmpty(wikiPageUrl))
                throw new ArgumentException("CannotCreateAbsoluteUri");
			
			// The base provider is initialized only after the wiki page URL has been checked.
			base.Initialize(settings);
		}
	}
}
