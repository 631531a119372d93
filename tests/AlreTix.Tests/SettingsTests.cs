/*
 * Checks settings read at start-up. The backend file must match Defined's server fields. A
 * ForceUpdate flag in parameters.json deletes the shared parameter file once and is then cleared.
 * The ClearCache and ClearCookies user settings act on the first browser made and are reset in the
 * saved settings.
 */
using System.IO;
using System.Windows.Forms;
using DotNetBrowser;
using TaltaTor;
using TaltaTor.BrowseContent;
using TaltaTor.BrowseContent.Models;
using TaltaTor.BrowseContent.Properties;
using Xunit;

namespace AlreTix.Tests
{
    public class SettingsTests
    {
        // Before any test method is compiled: Mono runs Defined's initializer then, and Config needs the Revit version.
        public SettingsTests()
        {
            RevitSession.Init();
        }

        [Fact]
        public void BackendFilePointsAtTheServer()
        {
            var lines = File.ReadAllLines(Config.Instance.CadSettingsFolder + "backend.txt");
            // backend.txt holds protocol, portal and web API on three lines, in that order.
            Assert.Equal(lines, new[] { Defined.protocol, Defined.portal, Defined.webapi });
        }

        [Fact]
        public void ForceUpdateDeletesTheSharedParameterFileOnce()
        {
            // parameters.json sits next to the add-in's DLL. Its old content is restored in
            // finally, or the file is deleted if there was none.
            var file = ACHelper.GetDllPath() + "/parameters.json";
            var shared = Config.Instance.SharedParameterFileName;
            var original = File.Exists(file) ? File.ReadAllText(file) : null;
            try
            {
                // Reading settings with ForceUpdate true deletes the shared file and writes the
                // flag back as false. Both the returned settings and the file then show false.
                File.WriteAllText(file, "{ \"ForceUpdate\": true, \"Version\": 2 }");
                File.WriteAllText(shared, "");
                Assert.False(Config.Instance.GetParameterSettings().ForceUpdate);
                Assert.False(File.Exists(shared));
                Assert.False(ParametersModel.LoadJson(File.ReadAllText(file)).ForceUpdate);

                // A second read, now with the flag cleared, leaves a new shared file in place.
                File.WriteAllText(shared, "");
                Config.Instance.GetParameterSettings();
                Assert.True(File.Exists(shared));
            }
            finally
            {
                if (original == null)
                {
                    File.Delete(file);
                }
                else
                {
                    File.WriteAllText(file, original);
                }
            }
        }

        [Fact]
        public void ClearCacheAndCookiesApplyToTheFirstBrowserOnly()
        {
            Settings.Default.ClearCache = true;
            Settings.Default.ClearCookies = true;
            // Clearing Initialized makes GetPluginSettings read the user settings again. The flags
            // move into Config and are cleared in the saved settings.
            Config.Instance.Initialized = false;
            Config.Instance.GetPluginSettings();
            Settings.Default.Reload();
            Assert.False(Settings.Default.ClearCache || Settings.Default.ClearCookies);
            Assert.True(Config.Instance.ClearCache && Config.Instance.ClearCookies);

            var context = BrowserContext.DefaultContext;
            // Counts are taken first, since the default context is shared and earlier tests may
            // already have cleared it.
            var cleared = context.CacheStorage.ClearCount;
            var deleted = context.CookieStorage.DeleteAllCount;
            using (var form = new Form())
            {
                Assert.IsType<BrowserControlChrome>(BrowserControl.Create(form));
                Assert.Equal(cleared + 1, context.CacheStorage.ClearCount);
                Assert.Equal(deleted + 1, context.CookieStorage.DeleteAllCount);
                // A second browser clears nothing more: Config's flags were spent by the first
                // one.
                BrowserControl.Create(form);
                Assert.Equal(cleared + 1, context.CacheStorage.ClearCount);
                Assert.Equal(deleted + 1, context.CookieStorage.DeleteAllCount);
            }
        }
    }
}
