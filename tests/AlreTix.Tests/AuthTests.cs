/*
 * Exercises sign-in: opening a featured manufacturer's page, loading the error dialog's page,
 * reusing and renewing the saved access token, and falling back when the server can't be reached.
 * Tests that show a window first queue a Page.Play callback. The callback returns false until its
 * window or page is there, and true once it has handled it. The captured Browser is inspected
 * after the command or dialog returns. Saved writes tokens into Settings.Default.LoginResult as
 * JSON, and Field reads form-encoded post bodies back.
 */
using System;
using System.Linq;
using System.Net;
using DotNetBrowser;
using Newtonsoft.Json;
using TaltaTor;
using TaltaTor.BrowseContent;
using TaltaTor.BrowseContent.Properties;
using TaltaTor.Ribbon;
using Xunit;

namespace AlreTix.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so the constructor's session set-up runs before
    /// every test in this class.
    /// </summary>
    public class AuthTests
    {
        // Before any test method is compiled: Mono runs Defined's initializer then, and Config needs the Revit version.
        public AuthTests()
        {
            RevitSession.Init();
        }

        [Fact]
        public void FeaturedManufacturerOpensTheBrowserSignedInAtItsPage()
        {
            // An empty project JSON is enough here, since the command only opens the browser.
            var data = RevitSession.Open("{}");
            // The first brand of the server's featured list becomes the target page.
            // FeaturedManufacturer1.Url is static, so it is set before the command is made and
            // run.
            var brands = new Bim();
            brands.LoadJson(FeaturedManufacturers.GetFeaturedManufacturers());
            FeaturedManufacturer1.Url = brands.Manufacturers[0].Url;
            Browser browser = null;
            // Waits until both the page defining execute and the ContentBrowser form exist, keeps
            // the browser for the asserts, then closes the form.
            Page.Play(() =>
            {
                browser = Page.Find("execute");
                var form = System.Windows.Forms.Application.OpenForms.OfType<ContentBrowser>().FirstOrDefault();
                if (browser == null || form == null)
                {
                    return false;
                }
                form.Close();
                return true;
            });

            Assert.Equal(Autodesk.Revit.UI.Result.Succeeded, RevitSession.Run(new FeaturedManufacturer1(), data, out _));
            // Single asserts that the page made exactly one load, the sign-in post.
            var load = browser.Loads.Single();
            // The host part comes from Defined's fields, so changing Defined.protocol or
            // Defined.portal changes this expected URL. The query names the CAD platform and its
            // version.
            Assert.Equal(Defined.protocol + Defined.portal + "/account/cadlogin?addonversion=4&apiversion=2&cadplatform=Revit&cadversion=2020&ieversion=0", load.URL);
            // The post body carries the page to open after sign-in and the raw access token.
            // Auth.GetBearer returns that token with a "Bearer " prefix.
            Assert.Equal(FeaturedManufacturer1.Url, Field(load.PostData, "redirect"));
            Assert.Equal("Bearer " + Field(load.PostData, "accesstoken"), Auth.GetBearer());
            Assert.Equal("Content-Type: application/x-www-form-urlencoded", load.HttpHeaders);
        }

        [Fact]
        public void ErrorDialogShowsTheMessagePageAndClosesOnItsCloseClick()
        {
            // Signs in first, because the dialog's page is reached through the same sign-in post,
            // as its redirect.
            Auth.Login();
            // The message holds % and &, so the query assert below shows they travel URL-encoded
            // and decode back unchanged.
            var dialog = new ErrorDialog { Message = "Disk full: 100% & more", Description = "x" };
            Browser browser = null;
            Page.Play(() =>
            {
                // Waits for the page that defines extErrorDialogCloseClick and calls it as the
                // close button would. The test relies on that call closing the dialog so Display
                // returns.
                browser = Page.Find("extErrorDialogCloseClick");
                browser?.CallFunction("extErrorDialogCloseClick");
                return browser != null;
            });

            dialog.Display();
            // The redirect is a full URL: its path names the dialog page, and its query carries
            // the message. Field reads the query after the leading '?' is trimmed.
            var page = new Uri(Field(browser.Loads.Single().PostData, "redirect"));
            Assert.Equal("/CadApplication/ErrorDialog", page.AbsolutePath);
            Assert.Equal(dialog.Message, Field(page.Query.TrimStart('?'), "message"));
        }

        [Fact]
        public void LoginReusesTheSavedTokenUntilForcedOrExpired()
        {
            // Loads plugin settings so that ForceLogin can then be set for this session's logins.
            Config.Instance.GetPluginSettings();
            Config.Instance.ForceLogin = false;
            // A token saved with two minutes left counts as not expired but old, so Login keeps it
            // instead of fetching a new one.
            Settings.Default.LoginResult = Saved("saved", TimeSpan.FromMinutes(2));
            Auth.Login();
            Assert.Equal("Bearer saved", Auth.GetBearer());
            Assert.False(Auth.IsTokenExpired());
            Assert.True(Auth.IsTokenOld());

            // ForceLogin in the user settings applies to the next session's first login only.
            Settings.Default.ForceLogin = true;
            // Clearing Initialized makes the next Login read the user settings again, as at a new
            // session's start, so the ForceLogin flag is picked up.
            Config.Instance.Initialized = false;
            Auth.Login();
            var fresh = Auth.GetBearer();
            Assert.NotEqual("Bearer saved", fresh);
            Assert.False(Auth.IsTokenOld());
            // After a reload the stored flag reads false, so it was consumed. The saved
            // LoginResult holds the new token.
            Settings.Default.Reload();
            Assert.False(Settings.Default.ForceLogin);
            Assert.Equal(fresh, "Bearer " + JsonConvert.DeserializeObject<LoginResult>(Settings.Default.LoginResult).AccessToken);
            // A second Login in the same session reuses the token just saved.
            Auth.Login();
            Assert.Equal(fresh, Auth.GetBearer());

            // A token that expired a minute ago is replaced even without ForceLogin. With the
            // server reachable, IsTokenValid then returns true.
            Settings.Default.LoginResult = Saved("stale", TimeSpan.FromMinutes(-1));
            Auth.Login();
            var message = "";
            Assert.True(Auth.IsTokenValid(ref message));
            Assert.NotEqual("Bearer stale", Auth.GetBearer());
        }

        [Fact]
        public void ProductUrlResolvesThroughTheServerAndAnUnreachableServerGivesTheConnectionError()
        {
            Auth.Login();
            Assert.Equal("a1c4a1e0-0001-4c00-8000-000000000001", ACHelper.ProductUrl2Guid("https://www.taltator.com/products/tt-chair"));

            // Both hosts are static and seen by every later test, so they are saved here and put
            // back in finally.
            var portal = Defined.portal;
            var webapi = Defined.webapi;
            try
            {
                // Points portal and web API at a local address the test expects to be unreachable.
                // The featured list then comes back as null instead of throwing.
                Defined.portal = Defined.webapi = "localhost:9";
                Assert.Null(FeaturedManufacturers.GetFeaturedManufacturers());

                string shown = null;
                // ProductUrl2Guid shows an ErrorDialog when its request fails. The callback
                // records the dialog's message and closes it so the call can return null.
                Page.Play(() =>
                {
                    var dialog = System.Windows.Forms.Application.OpenForms.OfType<ErrorDialog>().FirstOrDefault();
                    shown = dialog?.Message;
                    dialog?.Close();
                    return dialog != null;
                });
                Assert.Null(ACHelper.ProductUrl2Guid("https://www.taltator.com/products/tt-stool"));
                Assert.Equal(Config.NO_CONNECTION, shown);

                // With an expired token and no server, IsTokenValid fails and reports the
                // connection message through its ref argument.
                Settings.Default.LoginResult = Saved("stale", TimeSpan.FromMinutes(-1));
                Auth.Login();
                var message = "";
                Assert.False(Auth.IsTokenValid(ref message));
                Assert.Equal(Config.NO_CONNECTION, message);
            }
            finally
            {
                Defined.portal = portal;
                Defined.webapi = webapi;
                // Signs in again against the restored hosts, so later tests do not start with the
                // expired token saved above.
                Auth.Login();
            }
        }

        /// <summary>
        /// Builds the JSON that Login reads from Settings.Default.LoginResult. ExpiresAt is UTC now
        /// plus p_left, so a negative p_left gives an already expired token. ExpiresIn is fixed at
        /// 3600.
        /// </summary>
        private static string Saved(string p_token, TimeSpan p_left)
        {
            return JsonConvert.SerializeObject(new LoginResult { AccessToken = p_token, ExpiresIn = 3600, ExpiresAt = DateTime.UtcNow + p_left });
        }

        /// <summary>
        /// Splits a form-encoded string on '&amp;' and then '=', and URL-decodes the value of
        /// p_name. For example, "a=1&amp;redirect=x%3Fy" gives "x?y" for "redirect". Single throws
        /// if the name is absent or repeated. Only the text before a second '=' is kept, so values
        /// must arrive encoded.
        /// </summary>
        private static string Field(string p_form, string p_name)
        {
            return p_form.Split('&').Select(p => p.Split('=')).Where(p => p[0] == p_name).Select(p => WebUtility.UrlDecode(p[1])).Single();
        }
    }
}
