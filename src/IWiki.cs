/*
 * Defines a wiki record (identity, creation time, naming, ownership and whether it inherits
 * permissions) and the provider contract that stores such records. WikiManager forwards all of its
 * wiki calls to this provider.
 */
using System;
using System.Collections;

namespace Telerik.Wiki
{
   public interface IWiki
   {
      Guid ID
      {
         get;
         set;
      }

      DateTime Created
      {
         get;
         set;
      }

      string Name
      {
         get;
         set;
      }

      string Description
      {
         get;
         set;
      }

      string Owner
      {
         get;
         set;
      }

      bool InheritsPermissions
      {
         get;
         set;
      }
   }

   public interface IWikiProvider
   {
      IWiki CreateWiki();

      IWiki CreateWiki(string name);

      IList GetWikis();

      /// <summary>
      /// The from and max arguments select a page of results. The total is passed by ref so the
      /// provider can report the full count, and sortExp is passed straight through.
      /// </summary>
      IList GetWikis(int from, int max, ref int total, string sortExp);

      IWiki GetWiki(Guid id);

      IWiki GetWiki(string name);

      int SelectCount();

      void DeleteWiki(Guid id);

      void DeleteWiki(IWiki wiki);

      void SaveWiki(IWiki wiki);
   }
}
