/*
 * Runs the product and property-cloud commands end to end. Each test builds project JSON with
 * Chair, opens it through RevitSession, and queues page steps with On, CloseProgressWhenFinished
 * and ReadResult. It then runs the command and checks family parameters, stored clouds and the
 * text the result page received. The queued steps are WinForms timers that only tick while the
 * command's dialogs pump messages, so they must be registered before RevitSession.Run, which
 * blocks until the command returns. A step returns true to stop polling, and On closes a window
 * whose step has not finished within 20 seconds.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using DotNetBrowser;
using DotNetBrowser.WinForms;
using TaltaTor;
using TaltaTor.BrowseContent;
using Xunit;

namespace AlreTix.Tests
{
    /// <summary>The commands that change products and their property clouds, with the page played.</summary>
    public class UpdateTests
    {
        /// <summary>
        /// Product identifiers used in the page's argument strings and expected back in the offered
        /// script and the result text.
        /// </summary>
        private const string ChairGuid = "a1c4a1e0-0001-4c00-8000-000000000001";

        /// <summary>
        /// Id of the storage schema holding an element's property cloud list; Cloud101 splices it
        /// into instance storage.
        /// </summary>
        private const string CloudsSchema = "28362243-ed5b-44da-9ebf-55fe47438252";

        private const string TableGuid = "a1c4a1e0-0002-4c00-8000-000000000002";

        /// <summary>
        /// The wall panel product is carried by two types of a system family, both holding this
        /// value in their Product Guid parameter.
        /// </summary>
        private const string WallPanelGuid = "a1c4a1e0-0003-4c00-8000-000000000003";

        /// <summary>An element's storage holding property cloud 101.</summary>
        private const string Cloud101 = @", ""Entities"": [ { ""Schema"": """ + CloudsSchema + @""", ""Name"": ""BOPCInfoList"",
                ""Fields"": { ""BOPCInfoList"": ""<ACBOPCClouds><Items><ACBOPCCloud><Name>Acoustics</Name><CloudId>101</CloudId></ACBOPCCloud></Items></ACBOPCClouds>"" } } ]";

        [Fact]
        public void UpdateProductBringsThePickedFamilyToTheCatalogueEditionAndReportsIt()
        {
            // The chair starts at edition 1 with seat height 1.4764, with manufacturer and URL
            // parameters defined but unset, and no Stackable parameter. The asserts expect edition
            // 3, 1.5748 and Stackable 1, so the update must overwrite values and add a missing
            // parameter.
            var data = RevitSession.Open(Chair(@", { ""Name"": ""Seat height"", ""Type"": ""Length"", ""Group"": ""PG_GEOMETRY"", ""Guid"": ""b1a40000-0000-4000-8000-000000000005"" },
    { ""Name"": ""Product data url"", ""Type"": ""URL"", ""Group"": ""PG_IDENTITY_DATA"", ""Guid"": ""b1a40000-0000-4000-8000-000000000003"" },
    { ""Name"": ""Manufacturer name"", ""Type"": ""Text"", ""Group"": ""PG_IDENTITY_DATA"", ""Guid"": ""b1a40000-0000-4000-8000-000000000004"" }",
                @", ""Seat height"": 1.4764", ""));
            // Filled by page steps during Run and read only after Run returns.
            string offered = null;
            string result = null;
            // Queued first so its timer already polls when the progress window opens; until
            // setFinished appears its ticks do nothing.
            CloseProgressWhenFinished();
            On<SelectForUpdate>((form, page) =>
            {
                // The ready call makes the dialog push what it offers to the page, so the last
                // script run is that push.
                page.CallFunction("extProductUpdateView_Ready");
                offered = page.Scripts.Last();
                page.CallFunction("extUpdateProducts", ChairGuid + ",1,false");
                return true;
            });
            ReadResult<ProductUpdateResult>(r => result = r);

            // The queued timers fire inside the command's message loops, so by the time Run
            // returns each capture is set or its window was closed at the deadline.
            RevitSession.Run(new UpdateProduct(), data, out _);

            Assert.Equal("FakePost('" + ChairGuid + ",1');", offered);
            var chair = Symbol(data);
            Assert.Equal("3", chair.LookupParameter("Edition number").AsString());
            // Compared to four decimals because the parameter holds a double.
            Assert.Equal(1.5748, chair.LookupParameter("Seat height").AsDouble(), 4);
            Assert.Equal("TaltaTor Furniture", chair.LookupParameter("Manufacturer name").AsString());
            Assert.Equal("https://www.taltator.com/products/tt-chair", chair.LookupParameter("Product data url").AsString());
            Assert.Equal(1, chair.LookupParameter("Stackable").AsInteger());
            // Matches a fragment of the result JSON, so the test depends on productguid directly
            // preceding isupdated.
            Assert.Contains("\"productguid\":\"" + ChairGuid + "\",\"isupdated\":true", result);
        }

        [Fact]
        public void UpdateProductCancelledOnItsProgressPageClosesTheFamilyItOpenedAndReportsTheCancel()
        {
            // With no extras, the chair has only FAMILY_CONTENT_URL and Edition number.
            var data = RevitSession.Open(Chair("", "", ""));
            string result = null;
            CloseProgressWhenFinished();
            On<SelectForUpdate>((form, page) =>
            {
                page.CallFunction("extUpdateProducts", ChairGuid + ",1,false");
                return true;
            });
            On<UpdateProgressBar>((form, page) =>
            {
                // Holds the cancel back until the page has been told 90 percent, so it lands late
                // in the job rather than before any work.
                if (!page.Scripts.Contains("setProgress(90)"))
                {
                    return false;
                }
                page.CallFunction("extProgressDialogCancelClick");
                return true;
            });
            ReadResult<ProductUpdateResult>(r => result = r);

            RevitSession.Run(new UpdateProduct(), data, out _);

            // Edition stays 1: a cancelled update must leave the project's family unchanged.
            Assert.Equal("1", Symbol(data).LookupParameter("Edition number").AsString());
            Assert.Contains("\"isupdated\":false,\"error\":\"Cancelled\"", result);
            // Reads the application's non-public Documents field by reflection to list open
            // documents; no family document may remain after the cancel.
            var open = (System.Collections.IEnumerable)typeof(Autodesk.Revit.ApplicationServices.Application)
                .GetField("Documents", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(RevitSession.App);
            Assert.DoesNotContain(open.Cast<Document>(), d => d.IsFamilyDocument);
        }

        [Fact]
        public void UpdateBOPCAddsTheStoredCloudsCataloguePropertiesToEachFamilyAndTypeAndReportsThem()
        {
            // Beside the chair, the table family and two wall types of one product carry cloud 101; nothing is selected.
            var data = RevitSession.Open(Chair(@", { ""Name"": ""AcousticsBOPCEditionNumber"", ""Type"": ""Integer"", ""Group"": ""PG_TEXT"" }",
                @", ""AcousticsBOPCEditionNumber"": 1", Cloud101, @", { ""Id"": 30, ""Name"": ""TT Table"", ""Category"": ""OST_Furniture"",
  ""Parameters"": [ { ""Name"": ""FAMILY_CONTENT_URL"", ""Type"": ""URL"", ""Group"": ""PG_IDENTITY_DATA"" } ],
  ""Types"": [ { ""Id"": 31, ""Name"": ""1200x800"", ""Values"": { ""FAMILY_CONTENT_URL"": ""https://www.taltator.com/products/tt-table"" } } ] },
  { ""Name"": ""Basic Wall"", ""System"": true, ""Category"": ""OST_Walls"", ""Parameters"": [ { ""Name"": ""Product Guid"", ""Type"": ""Text"", ""Group"": ""PG_IDENTITY_DATA"" } ],
  ""Types"": [ { ""Id"": 20, ""Name"": ""TT Wall Panel 100"", ""Values"": { ""Product Guid"": """ + WallPanelGuid + @""" } },
    { ""Id"": 22, ""Name"": ""TT Wall Panel 200"", ""Values"": { ""Product Guid"": """ + WallPanelGuid + @""" } } ] }",
                @", { ""Id"": 32, ""Type"": 31" + Cloud101 + @" }, { ""Id"": 21, ""Type"": 20" + Cloud101 + @" }, { ""Id"": 23, ""Type"": 22" + Cloud101 + " }"));
            var doc = data.Application.ActiveUIDocument.Document;
            // Chair selects instance 12, so the selection is cleared to make the command find
            // products through their stored clouds.
            data.Application.ActiveUIDocument.Selection.SetElementIds(new ElementId[0]);
            string offered = null;
            string result = null;
            CloseProgressWhenFinished();
            On<SelectForUpdate>((form, page) =>
            {
                // A tick can land before the page defines extUpdateBOPC; returning false keeps
                // polling until it does.
                if (!page.HasFunction("extUpdateBOPC"))
                {
                    return false;
                }
                page.CallFunction("extProductUpdateView_Ready");
                offered = page.Scripts.Last();
                // One product,cloud,number triple per product, separated by semicolons; a single
                // wall panel entry must reach both wall types that share the GUID.
                page.CallFunction("extUpdateBOPC", ChairGuid + ",101,1;" + TableGuid + ",101,-1;" + WallPanelGuid + ",101,-1");
                return true;
            });
            ReadResult<BopcUpdateResult>(r => result = r);

            RevitSession.Run(new UpdateBOPC(), data, out _);

            Assert.Equal("FakePost('" + ChairGuid + ",101,1;" + TableGuid + ",101,-1;" + WallPanelGuid + ",101,-1');", offered);
            // Element 11 is the chair's type: the cloud is stored on instance 12, but the values
            // land on the type.
            var chair = doc.GetElement(new ElementId(11));
            Assert.Equal("A", chair.LookupParameter("AcousticClass").AsString());
            Assert.Equal(0.85, chair.LookupParameter("SoundAbsorption").AsDouble(), 4);
            Assert.Equal("https://www.taltator.com/docs/tt-chair-acoustics.pdf", chair.LookupParameter("AcousticReport").AsString());
            // The test expects InternalNote not to be added to the chair type.
            Assert.Null(chair.LookupParameter("InternalNote"));
            Assert.Equal(2, chair.LookupParameter("AcousticsBOPCEditionNumber").AsInteger());
            // The table type gets B and both wall types get C; the null-conditional turns a
            // missing parameter into null, so the assert fails instead of throwing.
            Assert.Equal(new[] { "B", "C", "C" }, new[] { 31, 20, 22 }.Select(id => doc.GetElement(new ElementId(id)).LookupParameter("AcousticClass")?.AsString()));
            foreach (var guid in new[] { ChairGuid, TableGuid, WallPanelGuid })
            {
                Assert.Contains("\"productguid\":\"" + guid + "\",\"clouds\":[{\"id\":101,\"isupdated\":true", result);
            }
        }

        [Fact]
        public void BrowseBOPCAddsACloudToTheSelectedFamilyAndLinksAndUnlinksIt()
        {
            var data = RevitSession.Open(Chair("", "", ""));
            var doc = data.Application.ActiveUIDocument.Document;
            // Reads the cloud list stored on instance 13, the second chair; null when nothing is
            // stored, and Single throws unless exactly one cloud is there.
            Func<ACBOPCCloud> stored = () => new ACBOPCSchemaManager().getBOPCClouds(doc.GetElement(new ElementId(13)))?.Items.Single();
            bool? linked = null;
            bool? unlinked = null;
            // The first add meets two definitions named RecycledContent in the shared parameter file and fails; the
            // second, with the file put back, adds the cloud.
            ACHelper.SetSharedParametersFileAndCreateGroupIfDoesNotExist(doc);
            var shared = Config.Instance.SharedParameterFileName;
            // Kept so the second add can restore the file.
            var before = File.ReadAllText(shared);
            // Second tab-separated column of the add-in's GROUP line, reused as the group column
            // of the PARAM lines appended below.
            var group = File.ReadAllLines(shared).First(l => l.StartsWith("GROUP\t") && l.EndsWith("\tTaltaTorAWS")).Split('\t')[1];
            File.AppendAllLines(shared, new[] { Guid.NewGuid(), Guid.NewGuid() }.Select(g => "PARAM\t" + g + "\tRecycledContent\tINTEGER\t" + group + "\t1"));
            ACBOPCCloud storedAfterFailure = null;
            int adds = 0;
            On<BOPCBrowser>((form, page) =>
            {
                // Skips ticks while an add is running or a progress window is open, so each add
                // starts only after the previous one finished.
                if (!page.HasFunction("extAddBOPC") || form.IsExtAddBOPC || Application.OpenForms.OfType<TaltaTor.BrowseContent.ProgressBar>().Any())
                {
                    return false;
                }
                if (adds < 2)
                {
                    // True on the second pass only: capture what the failed first add stored, then
                    // restore the file before retrying.
                    if (adds++ == 1)
                    {
                        storedAfterFailure = stored();
                        File.WriteAllText(shared, before);
                    }
                    // Each closer handles one progress window, so every add queues its own.
                    CloseProgressWhenFinished();
                    page.CallFunction("extAddBOPC", 102);
                    // Returning false keeps this step polling, so after the second add it goes on
                    // to link and unlink.
                    return false;
                }
                page.CallFunction("extLinkBOPC", 102);
                // IsLinked is read right after each call, so the test expects the stored cloud to
                // change before CallFunction returns.
                linked = stored().IsLinked;
                page.CallFunction("extUnlinkBOPC", 102);
                unlinked = stored().IsLinked;
                form.Close();
                return true;
            });

            RevitSession.Run(new BrowseBOPC(), data, out _);

            // Null shows the failed add stored no cloud.
            Assert.Null(storedAfterFailure);
            Assert.Equal("Sustainability", stored().Name);
            Assert.True(linked);
            Assert.False(unlinked);
            var chair = Symbol(data);
            Assert.Equal(12.3, chair.LookupParameter("CarbonFootprint").AsDouble(), 4);
            Assert.Equal(1, chair.LookupParameter("EpdAvailable").AsInteger());
            Assert.Equal(5, chair.LookupParameter("SustainabilityBOPCEditionNumber").AsInteger());
            // InstalledIn is expected on instance 12, the selected chair, while the other cloud
            // values are on the chair's type.
            Assert.Equal("Meeting room", doc.GetElement(new ElementId(12)).LookupParameter("InstalledIn").AsString());
        }

        [Fact]
        public void CommandsWithNothingToWorkOnSaySo()
        {
            var data = RevitSession.Open("{}");
            string message = null;
            // Kept as an Action because each On step stops after one dialog, and the error dialog
            // appears once per command.
            Action answerError = () => On<ErrorDialog>((form, page) =>
            {
                if (!page.HasFunction("extErrorDialogCloseClick"))
                {
                    return false;
                }
                // The post data is URL-encoded twice, so it is decoded twice before the
                // message=...& field is matched.
                message = WebUtility.UrlDecode(WebUtility.UrlDecode(page.Loads.Last().PostData));
                page.CallFunction("extErrorDialogCloseClick");
                return true;
            });
            answerError();
            CloseProgressWhenFinished();

            RevitSession.Run(new UpdateProduct(), data, out _);

            Assert.Contains("message=" + Config.NO_UPDATES + "&", message);
            // Queued again for BrowseBOPC, since the first step stopped after UpdateProduct's
            // dialog.
            answerError();

            RevitSession.Run(new BrowseBOPC(), data, out _);

            Assert.Contains("message=" + Config.SELECT_ONE + "&", message);

            // A selected family of no catalogue product, with no clouds stored, has no property cloud page.
            var desk = RevitSession.Open(@"{ ""Families"": [ { ""Id"": 10, ""Name"": ""Desk"", ""Category"": ""OST_Furniture"", ""Types"": [ { ""Id"": 11, ""Name"": ""A"" } ] } ],
  ""Instances"": [ { ""Id"": 12, ""Type"": 11 } ] }").Application.ActiveUIDocument;
            // The manager's static fields are set by hand, with the element type cleared, so
            // getBOPCUrl sees only the desk instance, without a command run.
            ACBOPCManager.m_activeUIDoc = desk;
            ACBOPCManager.m_firstSelFInst = (FamilyInstance)desk.Document.GetElement(new ElementId(12));
            ACBOPCManager.m_firstSelElemType = null;
            Assert.Null(ACBOPCManager.getBOPCUrl());
        }

        /// <summary>TT Chair as the catalogue gave it at edition 1, placed twice, the first selected; the arguments add
        /// parameters, their values, the first instance's storage, other families and their instances.</summary>
        private static string Chair(string p_parameters, string p_values, string p_storage, string p_families = "", string p_instances = "")
        {
            // Fragments are spliced in at fixed points: parameters after Edition number, values
            // after its value, storage into instance 12, families after the chair and instances
            // after instance 13. Each must be empty or start with a comma for the JSON to stay
            // valid.
            return @"{ ""Families"": [ { ""Id"": 10, ""Name"": ""TT Chair"", ""Category"": ""OST_Furniture"", ""Parameters"": [
    { ""Name"": ""FAMILY_CONTENT_URL"", ""Type"": ""URL"", ""Group"": ""PG_IDENTITY_DATA"" },
    { ""Name"": ""Edition number"", ""Type"": ""Text"", ""Group"": ""PG_IDENTITY_DATA"", ""Guid"": ""b1a40000-0000-4000-8000-000000000001"" }" + p_parameters + @" ],
  ""Types"": [ { ""Id"": 11, ""Name"": ""600x400"", ""Values"": { ""FAMILY_CONTENT_URL"": ""https://www.taltator.com/products/tt-chair"", ""Edition number"": ""1""" + p_values + @" } } ] }" + p_families + @" ],
  ""Instances"": [ { ""Id"": 12, ""Type"": 11" + p_storage + @" }, { ""Id"": 13, ""Type"": 11 }" + p_instances + @" ], ""Selection"": [ 12 ] }";
        }

        private static Element Symbol(Autodesk.Revit.UI.ExternalCommandData p_data)
        {
            // Single throws unless the project has exactly one family type, so only tests with the
            // chair alone call this.
            return new FilteredElementCollector(p_data.Application.ActiveUIDocument.Document).OfClass(typeof(FamilySymbol)).Single();
        }

        /// <summary>Plays a step on the first open window of type T once its page has loaded; after 20 s it closes
        /// that window instead, so a broken job fails the test rather than hanging it.</summary>
        private static void On<T>(Func<T, Browser, bool> p_step) where T : Form
        {
            // Fixed when the step is queued, so the 20 seconds include any wait for earlier
            // windows of the command.
            var deadline = DateTime.Now.AddSeconds(20);
            Page.Play(() =>
            {
                // Only the first open window of type T is looked at.
                var form = Application.OpenForms.OfType<T>().FirstOrDefault();
                var view = form?.Controls.OfType<WinFormsBrowserView>().FirstOrDefault();
                // Checked before the step, so a timed-out window closes whether or not its page
                // loaded; with no window, polling just stops.
                if (DateTime.Now > deadline)
                {
                    form?.Close();
                    return true;
                }
                // The step runs only once the page has loaded at least once; until then each tick
                // returns false.
                return view != null && view.Browser.Loads.Count > 0 && p_step(form, view.Browser);
            });
        }

        /// <summary>Hands on what the result window's page is given once it is ready, then closes the window.</summary>
        private static void ReadResult<T>(Action<string> p_read) where T : Form
        {
            On<T>((form, page) =>
            {
                // The ready call makes the window hand over its result, which is then the last
                // script run.
                page.CallFunction("extProductUpdateResultView_Ready");
                p_read(page.Scripts.Last());
                form.Close();
                return true;
            });
        }

        /// <summary>The page's OK on the next progress window once it shows its finish.</summary>
        private static void CloseProgressWhenFinished()
        {
            On<TaltaTor.BrowseContent.ProgressBar>((form, page) =>
            {
                // Waits for a script starting with setFinished, so earlier progress updates leave
                // the window alone.
                if (!page.Scripts.Any(s => s.StartsWith("setFinished")))
                {
                    return false;
                }
                page.CallFunction("extProgressDialogOkClick");
                return true;
            });
        }
    }
}
