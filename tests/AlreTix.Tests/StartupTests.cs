using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using TaltaTor.BrowseContent;
using TaltaTor.BrowseContent.Library;
using TaltaTor.BrowseContent.Properties;
using TaltaTor.Ribbon;
using Xunit;

namespace AlreTix.Tests
{
    public class StartupTests
    {
        // Before any test method is compiled: Mono runs Defined's initializer then, and Config needs the Revit version.
        public StartupTests()
        {
            RevitSession.Init();
        }

        [Fact]
        public void StartupMakesTheTabAndStopsAtTheWpfButtonsShutdownSavesTheWindowLayouts()
        {
            var ui = new UIControlledApplication(RevitSession.App);
            var ribbon = new TaltaTorRibbon();

            // Mono compiles AddTaltaTorCommands on its call, after the tab and the brands fetch: it has no WPF.
            var error = Record.Exception(() => ribbon.OnStartup(ui));
            Assert.IsType<FileNotFoundException>(error);
            Assert.Contains("PresentationCore", error.Message);
            Assert.Throws<ArgumentException>(() => ui.CreateRibbonTab("TaltaTor®"));
            Assert.Equal("CHROME", AppStore.Data.Browser);
            Assert.Equal("Featured Manufacturers", AppStore.Data.DynamicPanelName);
            Assert.Contains(AppStore.Data.Commands, c => c.ClassName == "TaltaTor.BrowseContent.UpdateProduct" && c.SmallImage == "UpdateProduct-16.png");

            // What ReadManufacturersJson gets: the featured brands of the catalogue, by sort order, with their pages.
            var brands = new Bim();
            brands.LoadJson(FeaturedManufacturers.GetFeaturedManufacturers());
            Assert.Equal(new[] { "TaltaTor Furniture", "Nordic Tables" }, brands.Manufacturers.Select(m => m.Name));
            Assert.Equal(Defined.apiprotocol + Defined.webapi + "/manufacturer/taltator-furniture", brands.Manufacturers[0].Url);

            // A window closed in this session is saved at shut-down and put back in the next one.
            using (var form = new Form { Name = "LayoutProbe" })
            {
                BoForms.Instance.PlaceForm(form);
                form.Show();
                form.Location = new Point(40, 30);
                form.Size = new Size(500, 400);
                form.Close();
            }
            Assert.Equal(Result.Succeeded, ribbon.OnShutdown(ui));
            Settings.Default.Reload();
            BoForms.Instance.Layouts = BoForms.LoadSettings();
            using (var next = new Form { Name = "LayoutProbe" })
            {
                BoForms.Instance.PlaceForm(next);
                Assert.Equal(new Point(40, 30), next.Location);
                Assert.Equal(new Size(500, 400), next.Size);
            }
        }
    }
}
