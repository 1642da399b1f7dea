using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Telerik.Cms.Engine;
using Telerik.Security;

namespace Telerik.Wiki.Data
{
   /// <summary>
   /// A wiki record.
   /// </summary>
   [Serializable]
   public class Wiki : IWiki
   {
      public Guid ID { get; set; }

      public DateTime Created { get; set; }

      public string Name { get; set; }

      public string Description { get; set; }

      public string Owner { get; set; }

      public bool InheritsPermissions { get; set; }
   }

   /// <summary>
   /// The generic content provider for wiki pages, which also keeps the wikis themselves.
   /// </summary>
   public class WikiContentProvider : ContentProviderBase, IWikiProvider
   {
      private readonly Dictionary<Guid, IWiki> wikis = new Dictionary<Guid, IWiki>();

      /// <summary>
      /// A new wiki, owned by the current user, that inherits the global rights. It is not stored
      /// until it is saved.
      /// </summary>
      public IWiki CreateWiki()
      {
         return new Wiki
         {
            ID = Guid.NewGuid(),
            Created = DateTime.Now,
            Description = string.Empty,
            Owner = SecurityManager.GetCurrentUserName(),
            InheritsPermissions = true
         };
      }

      public IWiki CreateWiki(string name)
      {
         IWiki wiki = CreateWiki();
         wiki.Name = name;
         return wiki;
      }

      public IList GetWikis()
      {
         int total = 0;
         return GetWikis(0, 0, ref total, "Name ASC");
      }

      /// <summary>
      /// Sorts by "Property [ASC|DESC]" of IWiki, then returns the page from "from" with at most
      /// "max" wikis; a max of 0 means all of them.
      /// </summary>
      public IList GetWikis(int from, int max, ref int total, string sortExp)
      {
         lock (wikis)
         {
            IEnumerable<IWiki> list = wikis.Values;
            string[] sort = (string.IsNullOrEmpty(sortExp) ? "Name" : sortExp.Trim()).Split(' ');
            var property = typeof(IWiki).GetProperty(sort[0]) ?? typeof(IWiki).GetProperty("Name");
            Func<IWiki, object> key = w => property.GetValue(w, null);
            list = sort.Length > 1 && sort[1].Equals("DESC", StringComparison.OrdinalIgnoreCase)
               ? list.OrderByDescending(key)
               : list.OrderBy(key);
            total = wikis.Count;
            list = list.Skip(from);
            if (max > 0)
            {
               list = list.Take(max);
            }
            return list.ToList();
         }
      }

      public IWiki GetWiki(Guid id)
      {
         lock (wikis)
         {
            IWiki wiki;
            return wikis.TryGetValue(id, out wiki) ? wiki : null;
         }
      }

      public IWiki GetWiki(string name)
      {
         lock (wikis)
         {
            return wikis.Values.FirstOrDefault(w => string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase));
         }
      }

      public int SelectCount()
      {
         lock (wikis)
         {
            return wikis.Count;
         }
      }

      public void DeleteWiki(Guid id)
      {
         lock (wikis)
         {
            wikis.Remove(id);
         }
      }

      public void DeleteWiki(IWiki wiki)
      {
         DeleteWiki(wiki.ID);
      }

      public void SaveWiki(IWiki wiki)
      {
         lock (wikis)
         {
            wikis[wiki.ID] = wiki;
         }
      }
   }
}
