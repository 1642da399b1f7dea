/*
 * Lets an editor pick an indexing service from a list for the object being edited. The getter
 * returns the text of the selected list item. The setter does not use the assigned value. Instead
 * it rebuilds the child controls, reads the edited object's IndexCatalogue property by reflection,
 * and selects the list item whose value matches it. If nothing matches, it selects the first item.
 */
using System;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Search.WebControls;
using Telerik.Cms.Engine.WebControls.Admin;

namespace Telerik.Wiki.WebControls
{
    public class IndexingServicesPicker : Telerik.Search.WebControls.IndexingServicesPicker
    {
        /// <summary>
        /// Gets or sets the control value.
        /// </summary>
        /// <returns>A <see cref="T:System.String"></see> that is the control value. </returns>
        public override string Value
        {
            get
            {
                // Null when nothing is selected, since SelectedIndex is then -1.
                if (this.Container.ServicesList.SelectedIndex > -1)
                    return this.Container.ServicesList.Items[this.Container.ServicesList.SelectedIndex].Text;
                return null;
            }
            set
            {
                // Rebuilding first makes sure Container and its services list exist before any
                // item is selected.
                this.RecreateChildControls();
                if (this.Container != null)
                {
                    this.Container.ServicesList.ClearSelection();
                    Type type = this.TypeContainer.GetType();
                    // Reflection lets any TypeContainer type be served. If that type has no
                    // IndexCatalogue property, indexCatalogue stays null.
                    PropertyInfo info = type.GetProperty("IndexCatalogue");
                    string indexCatalogue = null;
                    if (info != null)
                    {
                        indexCatalogue = info.GetValue(this.TypeContainer, null) as string;
                    }

                    ListItem item = this.Container.ServicesList.Items.FindByValue(indexCatalogue);
                    if (item != null)
                    {
                        item.Selected = true;
                    }
                    else if ((this.Container.ServicesList.Items.Count > 0) && (this.Container.ServicesList.SelectedIndex == -1))
                    {
                        // With no match, the first item is selected so that the getter yields a
                        // value. For example, a catalogue "X" missing from a three-item list
                        // selects item 0.
                        this.Container.ServicesList.Items[0].Selected = true;
                    }
                }
            }
        }
    }
}
