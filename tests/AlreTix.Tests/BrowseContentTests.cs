/*
 * Drives the browse command end to end. A queued page call or a Page.Play callback stands in for
 * the user on the content page or a dialog. The command downloads the model, and an optional type
 * catalogue, from a local file server. The test then inspects the resulting Revit document through
 * element collectors. Browse is the shared path: it opens a project from JSON, queues the execute
 * call when given a model, and runs BrowseContentExecute. The last test checks the catalogue's
 * filtering model directly, without the command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DotNetBrowser;
using DotNetBrowser.WinForms;
using TaltaTor;
using TaltaTor.BrowseContent;
using Xunit;
using Application = System.Windows.Forms.Application;

namespace AlreTix.Tests
{
    /// <summary>The browse command downloads the product the page picks, then loads and places it.</summary>
    public class BrowseContentTests
    {
        /// <summary>
        /// The page's execute call downloads from this base; file names are appended to it.
        /// </summary>
        private const string _kFiles = "https://localhost:5443/files/";

        /// <summary>
        /// Project JSON with no families or instances.
        /// </summary>
        private const string _kEmptyProject = "{}";

        [Fact]
        public void PickedFamilyIsDownloadedLoadedAndPlacedWithProgressOnThePage()
        {
            Browser progress = null;
            // Keeps the progress form's browser once it appears, to read the scripts the command
            // ran on it afterwards.
            Page.Play(() => (progress = BrowserOf<DownloadProgressBar>()) != null);

            var doc = Browse(_kEmptyProject, "TT_Table.rfa", "");

            // The download is saved in the model folder under its own file name.
            Assert.True(File.Exists(Config.Instance.ModelFolder + "TT_Table.rfa"));
            var family = Families(doc).Single();
            Assert.Equal("TT_Table", family.Name);
            // TypeNames sorts by name, so this order doesn't depend on the order Revit loads the
            // types.
            Assert.Equal(new[] { "1200x800", "1600x800" }, TypeNames(family));
            Assert.Equal("TT_Table", Instances(doc).Single().Symbol.Family.Name);
            // Progress and completion reach the page as script calls, and 90 is one of the
            // progress values sent.
            Assert.Contains("setProgress(90)", progress.Scripts);
            Assert.Contains("setFinished('download complete', 'icon-check')", progress.Scripts);
        }

        [Fact]
        public void TypesPickedFromTheTypeCatalogueAreLoaded()
        {
            // Picks types in the catalogue dialog: every row except row 0 and the 600x400 row,
            // then presses the accept button.
            Page.Play(() =>
            {
                var dialog = Application.OpenForms.OfType<SpecifyType>().FirstOrDefault();
                if (dialog == null)
                {
                    return false;
                }
                var grid = dialog.Controls.OfType<DataGridView>().Single();
                grid.ClearSelection();
                foreach (DataGridViewRow row in grid.Rows)
                {
                    // Row 0 is never selected, matching Rows, which skips the data table's first
                    // row of filter values.
                    row.Selected = row.Index > 0 && (string)row.Cells[0].Value != "600x400";
                }
                ((Button)dialog.AcceptButton).PerformClick();
                return true;
            });

            // TT_Chair.txt is the type catalogue passed along with the family.
            var doc = Browse(_kEmptyProject, "TT_Chair.rfa", "TT_Chair.txt");

            // Only the selected types are loaded, and the placed instance uses 800x500.
            Assert.Equal(new[] { "700x450", "800x500" }, TypeNames(Families(doc).Single()));
            Assert.Equal("800x500", Instances(doc).Single().Symbol.Name);
        }

        [Fact]
        public void ModelThatIsNoFamilyOrFailsToDownloadIsReportedAndNotLoaded()
        {
            var messages = new List<string>();

            // Each failing browse shows one ErrorDialog, so a close callback is queued before each
            // run.
            CloseErrorDialog(messages);
            // The text file downloads but is no family. Missing.rfa gets a 404 from the file
            // server.
            var doc = Browse(_kEmptyProject, "TT_Chair.txt", "");
            CloseErrorDialog(messages);
            Browse(_kEmptyProject, "Missing.rfa", "");

            // The first document stays without families: the text file was never loaded.
            Assert.Empty(Families(doc));
            Assert.Equal(2, messages.Count);
            Assert.Equal(Config.NOT_RFA, messages[0]);
            Assert.Contains("404", messages[1]);
        }

        [Fact]
        public void ExistingFamilyIsNotLoadedWhenTheUserDeclinesToOverwrite()
        {
            string question = null;
            Page.Play(() =>
            {
                // Takes the first open form whose type name contains MessageBox, records its text
                // and answers No.
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name.Contains("MessageBox"));
                if (box == null)
                {
                    return false;
                }
                question = box.Text;
                box.DialogResult = DialogResult.No;
                return true;
            });

            // The project already holds a TT_Table family with one type, named Old.
            var doc = Browse("{\"Families\":[{\"Id\":1,\"Name\":\"TT_Table\",\"Category\":\"OST_Furniture\",\"Parameters\":[],\"Types\":[{\"Id\":2,\"Name\":\"Old\"}]}]}", "TT_Table.rfa", "");

            Assert.Equal("Family already exists", question);
            // Declining keeps the existing family as it was and places nothing.
            Assert.Equal(new[] { "Old" }, TypeNames(Families(doc).Single()));
            Assert.Empty(Instances(doc));
        }

        [Fact]
        public void NextBrowseSignsInAtTheProductPageTheLastBrowseWentTo()
        {
            const string product = "https://localhost:5443/products/tt-table";
            // First browse: wait for the content page to finish loading, steer it to the product
            // page, and only call execute once it is there. This way the page the browse ends on
            // is the product page.
            Page.Play(() =>
            {
                var page = Page.Find("execute");
                if (page == null || page.Loading)
                {
                    return false;
                }
                if (page.URL != product)
                {
                    page.LoadURL(product);
                    return false;
                }
                page.CallFunction("execute", _kFiles + "TT_Table.rfa", "TT_Table.rfa", "", "");
                return true;
            });
            // With a null model no execute call is queued, so the callback above plays the page.
            Browse(_kEmptyProject, null, null);

            Browser next = null;
            // Second browse: keeps the new page's browser and closes the form without picking
            // anything.
            Page.Play(() =>
            {
                next = Page.Find("execute");
                Application.OpenForms.OfType<ContentBrowser>().FirstOrDefault()?.Close();
                return next != null;
            });
            Browse(_kEmptyProject, null, null);

            // The new sign-in post redirects to the product page the first browse ended on. The
            // body is decoded first because the URL is encoded in it.
            Assert.Contains("&redirect=" + product, WebUtility.UrlDecode(next.Loads.Single().PostData));
        }

        [Fact]
        public void TypeCatalogueFiltersNarrowTheTypesAndCancellingOneKeepsTheOthers()
        {
            var path = Path.Combine(RevitSession.TempFolder(), "T.txt");
            // A type catalogue whose header row starts with an empty cell and names columns as
            // name##type##unit, followed by four types, A to D, with width and height values.
            File.WriteAllText(path, ",Width##LENGTH##FEET,Height##LENGTH##FEET\nA,1,5\nB,2,5\nC,2,6\nD,3,6\n");
            var model = new DataGridModel(path);
            // Filter lists are indexed by value column (0 for Width, 1 for Height). Each starts
            // with (all), then the distinct values: heights 5 and 6.
            Assert.Equal(new[] { "(all)", "5", "6" }, model.FilterCmbBoxList[1]);

            // The arguments are the filter column, the index picked in its list, and the value.
            // Index 2 of the width list [(all),1,2,3] is 2, and of the height list it is 6. Width
            // 2 with height 6 leaves only C.
            Assert.True(model.DoFilter(0, 2, "2"));
            Assert.True(model.DoFilter(1, 2, "6"));
            Assert.Equal(new[] { "C" }, Rows(model));
            // The data table's first row holds the active value per column, with an empty cell for
            // the name column.
            Assert.Equal(new[] { "", "2", "6" }, model.GetDataTable().Rows[0].ItemArray);

            // Resetting width to (all) cancels that filter while the height filter stays. That
            // leaves C and D, and the width list shrinks to the widths still present.
            Assert.True(model.CancelFilter(0, model.FilterCmbBoxList[0].IndexOf("(all)")));
            Assert.Equal(new[] { "C", "D" }, Rows(model));
            Assert.Equal(new[] { "(all)", "2", "3" }, model.FilterCmbBoxList[0]);
            // Cancelling a filter that is already off, or picking (all) through DoFilter, returns
            // false and leaves the rows unchanged.
            Assert.False(model.CancelFilter(0, 0));
            Assert.False(model.DoFilter(1, 0, "(all)"));
            Assert.Equal(new[] { "C", "D" }, Rows(model));
        }

        /// <summary>
        /// Runs the browse command on the project while the page calls execute with the catalogue's files (with no
        /// model, the test plays the page); gives the document afterwards.
        /// </summary>
        private static Document Browse(string p_project, string p_model, string p_additional)
        {
            var data = RevitSession.Open(p_project);
            if (p_model != null)
            {
                // The catalogue URL is sent only when a catalogue name is given; an empty name
                // sends empty strings for both.
                Page.Call("execute", _kFiles + p_model, p_model, p_additional == "" ? "" : _kFiles + p_additional, p_additional);
            }
            string message;
            // A failure shows as a result other than Succeeded; the message itself is not checked.
            Assert.Equal(Result.Succeeded, RevitSession.Run(new BrowseContentExecute(), data, out message));
            // The command changes the active document in place, so that document is what the test
            // inspects.
            return data.Application.ActiveUIDocument.Document;
        }

        /// <summary>Closes the next ErrorDialog from its page, keeping its message.</summary>
        private static void CloseErrorDialog(List<string> p_messages)
        {
            // Waits until the dialog's browser defines extErrorDialogCloseClick, so the call lands
            // on the dialog's own page. The message is read before the close.
            Page.Play(() =>
            {
                var dialog = Application.OpenForms.OfType<ErrorDialog>().FirstOrDefault();
                var browser = BrowserOf<ErrorDialog>();
                if (browser == null || !browser.HasFunction("extErrorDialogCloseClick"))
                {
                    return false;
                }
                p_messages.Add(dialog.Message);
                browser.CallFunction("extErrorDialogCloseClick");
                return true;
            });
        }

        private static Browser BrowserOf<T>() where T : Form
        {
            // Browser of the first open form of type T that holds a WinFormsBrowserView, or null
            // while none is open.
            return Application.OpenForms.OfType<T>().SelectMany(f => f.Controls.OfType<WinFormsBrowserView>()).Select(v => v.Browser).FirstOrDefault();
        }

        private static IEnumerable<Family> Families(Document p_doc)
        {
            return new FilteredElementCollector(p_doc).OfClass(typeof(Family)).Cast<Family>();
        }

        private static IEnumerable<FamilyInstance> Instances(Document p_doc)
        {
            return new FilteredElementCollector(p_doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>();
        }

        private static string[] TypeNames(Family p_family)
        {
            // Sorted by name so asserts don't depend on the order the symbols come back in.
            return p_family.GetFamilySymbolIds().Select(i => p_family.Document.GetElement(i).Name).OrderBy(n => n).ToArray();
        }

        private static string[] Rows(DataGridModel p_model)
        {
            // Skips the first row of filter values and returns column 0, the type names.
            return p_model.GetDataTable().Rows.Cast<System.Data.DataRow>().Skip(1).Select(r => (string)r[0]).ToArray();
        }
    }
}
