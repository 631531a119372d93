using System.Windows.Forms;
using TaltaTor.BrowseContent;
using Xunit;

namespace AlreTix.Tests
{
    public class StartupTests
    {
        [Fact]
        public void RibbonCommandsChooseTheChromeBrowser()
        {
            RevitSession.Init();
            Assert.Equal("CHROME", AppStore.Data.Browser);
            Assert.Contains(AppStore.Data.Commands, c => c.ClassName == "TaltaTor.BrowseContent.UpdateProduct" && c.SmallImage == "UpdateProduct-16.png");
            using (var form = new Form())
            {
                Assert.IsType<BrowserControlChrome>(BrowserControl.Create(form));
            }
        }
    }
}
