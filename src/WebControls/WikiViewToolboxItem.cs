/*
 * Offers WikiView in the toolbox, with its display name and description taken from Messages.
 */
using Telerik.Web;
using Telerik.Wiki.Resources;

namespace Telerik.Wiki.WebControls
{
   public class WikiViewToolboxItem : ToolboxItem
   {
      public WikiViewToolboxItem()
         : base(typeof(WikiView))
      {
         DisplayName = Messages.WikiView_DisplayName;
         Description = Messages.WikiView_Description;
      }
   }
}
