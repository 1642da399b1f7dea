/*
 * Abstract provider contract for creating, listing, fetching, counting, deleting and saving wikis;
 * subclasses supply the storage, while Initialize records a security provider name from
 * configuration.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration.Provider;
using System.Security.Permissions;

using Telerik.Cms.Engine;

namespace Telerik.Wiki
{
	public abstract class WikiProvider : ProviderBase
	{
		private string securityProviderName;

		public abstract IWiki CreateWiki();
		public abstract IWiki CreateWiki(string name);

		public abstract IList GetWikis();
		/// <summary>
		/// total is passed by reference so an implementation can report a count back alongside the
		/// returned page.
		/// </summary>
		public abstract IList GetWikis(int from, int max, ref int total, string sortExp);

		public abstract IWiki GetWiki(Guid id);
		public abstract IWiki GetWiki(string name);

		public abstract int SelectCount();

		public abstract void DeleteWiki(Guid id);
		public abstract void DeleteWiki(IWiki wiki);

		public abstract void SaveWiki(IWiki wiki);

		public virtual String SecurityProviderName
		{
			get { return this.securityProviderName; }
		}
		

		public override void Initialize(string name, NameValueCollection config)
		{
			base.Initialize(name, config);
			// If the configuration has no securityProviderName key, the lookup returns null, so
			// SecurityProviderName stays null.
			this.securityProviderName = config["securityProviderName"];
		}
	}
}
