/*
 * Extends the version list with a compare action. The user ticks version rows, and a Compare row
 * command takes the first two ticked versions. It loads their "Content" data, resolving dynamic
 * links where flagged, diffs the two and shows the result with a heading naming both versions.
 * CreateChildControls does this setup only when ItemId is set: it stores the template container,
 * hides the diff panel and hooks the grid's row command. Every control property reads through that
 * stored container, so those properties depend on that setup having run. OnPreRender registers the
 * versioning script and its startup call when a preview URL is set.
 */
namespace Telerik.Wiki.WebControls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    using Telerik.Cms.Web.UI;
    using Telerik.Versioning;
    using Telerik.Versioning.WebControls;
    using Telerik.Web;
    using Telerik.Wiki.Resources;
    using Telerik.Web.UI.Editor.Diff;

    public class CompareVersionList : VersionList
    {
        /// <summary>
        /// Index of the grid column that holds the compare checkbox. It is -1 until
        /// GetSelectedVersions finds the column, then kept for the rest of the request.
        /// </summary>
        private int compareColumnIndex = -1;
        private GenericContainer container;

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // With an empty ItemId, container stays null and no compare handler is attached.
            if (this.ItemId != Guid.Empty)
            {
                this.container = ControlHelper.GetChildControl<GenericContainer>(this);

                // The diff panel and heading start hidden and are kept out of view state, so each
                // request shows them only if Compare runs in it.
                this.DiffContainer.Visible = false;
                this.DiffContainer.EnableViewState = false;
                this.CssFileLink1.AssemblyInfo = this.GetType();
                this.VersionsCompared.Text = null;
                ((Control)this.VersionsCompared).EnableViewState = false;
                
                this.Grid.RowCommand += this.Grid_RowCommand;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            if (this.Page != null && !string.IsNullOrEmpty(this.PreviewUrl))
            {
                this.Page.ClientScript.RegisterClientScriptResource(typeof(VersionList), "Telerik.Versioning.Resources.versioning.js");
                // The startup call passes the resolved preview URL and the item ID to the client
                // script.
                this.Page.ClientScript.RegisterStartupScript(typeof(VersionList), "create", string.Format("SfVersion.Create(\"{0}\",\"{1}\");", this.ResolveUrl(this.PreviewUrl), this.ItemId.ToString()), true);

            }
        }

        protected void Grid_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            if (e.CommandName == "Compare")
            {
                this.CompareVersions();
            }
        }

        /// <summary>
        /// Leaves the diff hidden when no checkbox column exists or fewer than two versions are
        /// ticked. With more than two ticked, only the first two in grid row order are compared.
        /// </summary>
        private void CompareVersions()
        {
            var grid = this.Grid;

            var compareVersions = this.GetSelectedVersions(grid);
            if (compareVersions == null || compareVersions.Count < 2)
            {
                return;
            }

            // The version manager is opened for this list's provider name.
            var manager = new VersionManager(this.ProviderName);
            var diffEngine = new DiffEngine();
            this.SetContentDiff(manager, diffEngine, compareVersions);
            this.VersionsCompared.Text = string.Format(Messages.ComparingVersions, compareVersions[0], compareVersions[1]);
            
            this.DiffContainer.Visible = true;
        }

        /// <summary>
        /// Finds the checkbox column by checking only the first row's cells. It then collects the
        /// "Version" data key of every row whose compareVersion box is checked. Example: rows for
        /// versions 5, 4 and 3 with 5 and 3 ticked return [5, 3].
        /// </summary>
        private List<int> GetSelectedVersions(GridView grid)
        {
            var count = grid.Columns.Count;

            for (int i = 0; i < count; i++)
            {
                var checkbox = ControlHelper.GetChildControl<CheckBox>(grid.Rows[0].Cells[i]);
                if (checkbox != null)
                {
                    this.compareColumnIndex = i;
                    break;
                }
            }

            // No checkbox column means nothing can be selected, so CompareVersions gets null and
            // stops.
            if (this.compareColumnIndex == -1)
            {
                return null;
            }

            List<int> result = new List<int>();
            foreach (GridViewRow row in grid.Rows)
            {
                int version = (int)((IDictionary)grid.DataKeys[row.RowIndex].Values)["Version"];

                CheckBox chb = row.Cells[this.compareColumnIndex].FindControl("compareVersion") as CheckBox;

                if (chb != null && chb.Checked)
                {
                    result.Add(version);
                }
            }

            return result;
        }

        private void SetContentDiff(VersionManager manager, DiffEngine diffEngine, List<int> versions)
        {
            // The first selected version is the reference text and the second is the compared
            // text, in that argument order to the diff engine.
            string referenceContent = this.GetDataByVersion(manager, versions[0], "Content");
            string comparedContent = this.GetDataByVersion(manager, versions[1], "Content");

            string diffContent = diffEngine.GetDiffs(referenceContent, comparedContent);

            // The diff output is written into the diffContent text control inside the shown
            // container.
            ITextControl diffText = this.container.GetControl<ITextControl>("diffContent", true);
            diffText.Text = diffContent;
        }

        /// <summary>
        /// Returns the data stored under dataKey for the given item, culture and version, as a
        /// string. Dynamic links are resolved only when the entry is flagged and a content URL
        /// service is available.
        /// </summary>
        private string GetDataByVersion(VersionManager manager, int version, string dataKey)
        {
            IVersionData[] versionDatas = manager.GetItem(this.ItemId, this.Culture, version).Data;
            foreach (var data in versionDatas)
            {
                if (data.Key == dataKey)
                {
                    var dynamicContent = data.Data.ToString();
                    if (data.HasDynamicLinks)
                    {
                        IUrlService urlService = UrlServices.GetContentService();
                        if (urlService != null)
                        {
                            urlService.TryResolveDynamicLinks(ref dynamicContent);
                        }
                    }

                    return dynamicContent;
                }
            }

            // When no entry has the key, an empty string is returned, so the diff runs against
            // empty text.
            return string.Empty;
        }

        protected Control DiffContainer
        {
            get { return this.container.GetControl<Control>("diffContainer", true); }
        }

        protected GridView Grid
        {
            // The grid is found by type rather than by ID.
            get { return this.container.GetControl<GridView>(); }
        }

        protected CssFileLink CssFileLink1
        {
            get { return this.container.GetControl<CssFileLink>("CssFileLink1", true); }
        }

        protected ITextControl VersionsCompared
        {
            get { return this.container.GetControl<ITextControl>("versionsCompared", true); }
        }
    }
}
