/*
 * Hosts a DotNetBrowser view inside the parent form and implements the BrowserControl operations
 * on it: navigation, cache clearing, enabling, and pushing progress into the page through
 * JavaScript. Page scripts call back into .NET through BrowserFunction objects. Some are
 * registered once by name in the constructor, and others are reassigned as properties of window
 * after every frame load. Each function object keeps a reference to this control, forwards its
 * call to a base-class handler, and reads string arguments through GetArg. Readiness is a flag
 * that Navigate clears and the next status change event sets.
 */
using TaltaTor.Library.Extensions;
using DotNetBrowser;
using DotNetBrowser.Events;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace TaltaTor.BrowseContent
{
    public class BrowserControlChrome : BrowserControl
    {
        /// <summary>
        /// Created in the constructor and used by every member; its Browser supplies the URL, HTML,
        /// storage and script execution.
        /// </summary>
        private BrowserView m_browserView;

        /// <summary>
        /// Cleared when Navigate starts and set by any StatusChangedEvent; IsReady reports it as
        /// is.
        /// </summary>
        private bool m_isReady = false;

        public BrowserControlChrome(Form p_parent) : base(p_parent)
        {
            m_browserView = new DotNetBrowser.WinForms.WinFormsBrowserView(BrowserFactory.Create());
            // Both handlers are attached before any page is loaded, so the first navigation
            // already updates readiness and installs the window callbacks.
            m_browserView.Browser.StatusChangedEvent += Browser_StatusChangedEvent;
            m_browserView.Browser.FinishLoadingFrameEvent += Browser_FinishLoadingFrameEvent;
            m_browserView.Browser.Context.NetworkService.NetworkDelegate = new SampleNetworkDelegate();

            // The view is added through a Control cast so it sits among the parent form's child
            // controls; DisposeBrowser removes it again.
            var control = (m_browserView as Control);
            m_parent.Controls.Add(control);

            // These functions are registered once, here, rather than on every frame load like the
            // window properties set in Browser_FinishLoadingFrameEvent. Each invoke forwards to
            // the matching base-class handler on this control.
            m_browserView.Browser.RegisterFunction("extProductUpdateView_Ready", new ExtProductUpdateView_Ready(this));
            m_browserView.Browser.RegisterFunction("extProductUpdateResultView_Ready", new ExtProductUpdateResultView_Ready(this));
            m_browserView.Browser.RegisterFunction("extUpdateProducts", new ExtUpdateProducts(this));
            m_browserView.Browser.RegisterFunction("extLinkBOPC", new ExtLinkBOPC(this));
            m_browserView.Browser.RegisterFunction("extUnlinkBOPC", new ExtUnlinkBOPC(this));
                
        }

        internal string GetSrc()
        {
            return m_browserView.Browser.GetHTML();
        }

        /// <summary>
        /// Any status change counts as readiness. The flag is set, the browser's current URL is
        /// copied into m_urlParam, and the base class is notified through WebBrowser_Navigated.
        /// </summary>
        private void Browser_StatusChangedEvent(Object sender, StatusEventArgs e)
        {
            m_isReady = true;
            m_urlParam.Url = m_browserView.Browser.URL;
            WebBrowser_Navigated();
        }

        /// <summary>
        /// Removes the view from the parent form before disposing it; every other member reaches
        /// through m_browserView, so nothing else should be called afterwards.
        /// </summary>
        public override void DisposeBrowser()
        {
            m_parent.Controls.Remove((Control) m_browserView);
            ((IDisposable) m_browserView).Dispose();
        }

        internal string GetUrl()
        {
            return m_browserView.Browser.URL;
        }

        public override void ClearCache()
        {
            // Clears both the browser cache and all cookies directly through the browser's storage
            // objects, with no page navigation involved.
            m_browserView.Browser.CacheStorage.ClearCache();
            m_browserView.Browser.CookieStorage.DeleteAll();
        }

        public override void Disable()
        {
            // Has an effect only when the view is a Panel; otherwise the cast yields null and the
            // call does nothing.
            var panel = m_browserView as Panel;
            if (panel != null) panel.Enabled = false;
        }

        public override void Enable()
        {
            // Same Panel check as Disable; a view that is not a Panel is left unchanged.
            var panel = m_browserView as Panel;
            if (panel != null) panel.Enabled = true;
        }

        /// <summary>
        /// Runs for each finished frame load. The callbacks are assigned to the page's window
        /// object every time, so each newly loaded document gets them again. ExtDocumentCompleted
        /// is raised at most once. m_documentCompleted is set only after a handler existed and was
        /// called, so loads that finish while no handler is attached are not counted, and a later
        /// load will still raise it.
        /// </summary>
        private void Browser_FinishLoadingFrameEvent(Object p_sender, FinishLoadingEventArgs p_event)
        {
            var jsWindow = m_browserView.Browser.ExecuteJavaScriptAndReturnValue("window");
            jsWindow.AsObject().SetProperty("execute", new ExtExecute(this));
            jsWindow.AsObject().SetProperty("extUpdateBOPC", new ExtUpdateBOPC(this));
            jsWindow.AsObject().SetProperty("extProgressDialogOkClick", new ExtProgressDialogOkClick(this));
            jsWindow.AsObject().SetProperty("extProgressDialogCancelClick", new ExtProgressDialogCancelClick(this));
            jsWindow.AsObject().SetProperty("extAddBOPC", new ExtAddBOPC(this));
            jsWindow.AsObject().SetProperty("extErrorDialogCloseClick", new ExtErrorDialogCloseClick(this));

            if (!m_documentCompleted)
            {
                if (ExtDocumentCompleted != null)
                {
                    ExtDocumentCompleted();

                    m_documentCompleted = true;
                }
            }
        }

        public override void Navigate()
        {
            // Readiness is reset before loading, so IsReady stays false until the browser next
            // reports a status change.
            m_isReady = false;
            try
            {
                // Only a null PostData selects the plain load; an empty string still goes through
                // LoadURLParams together with the extra headers.
                if (m_urlParam.PostData == null)
                {
                    m_browserView.Browser.LoadURL(m_urlParam.Url);
                }
                else
                {
                    var loadUrlParams = new LoadURLParams(m_urlParam.Url, m_urlParam.PostData, m_urlParam.ExtraHeaders);
                    m_browserView.Browser.LoadURL(loadUrlParams);
                }
            }
            catch (Exception ex)
            {
                // Load failures are shown to the user and swallowed, so callers see no exception,
                // and m_isReady stays false unless a status change arrives.
                ACHelper.ShowExceptionInfo(ex);
            }
        }

        /// <summary>
        /// Builds a call such as f('a',3) from the arguments. String arguments are wrapped in
        /// single quotes without escaping, so a quote inside one breaks the script. With no
        /// arguments the call is f().
        /// </summary>
        public override object InvokeScript(string scriptName, object[] args)
        {
            var js = String.Empty;
            foreach (var arg in args)
            {
                if (arg is string)
                {
                    js = js + "'" + arg.ToString() + "',";
                }
                else
                {
                    // Non-string arguments are written with the invariant culture, so a double
                    // keeps its point as decimal separator.
                    js = js + Convert.ToString(arg, System.Globalization.CultureInfo.InvariantCulture) + ",";
                }
            }
            // Drops the trailing comma the loop leaves after the last argument; for example,
            // 'a',3, becomes 'a',3.
            if (js.Length > 0)
            {
                js = js.Remove(js.Length - 1);
            }

            var script = String.Format("{0}({1});", scriptName, js);
            // The script's value is not read, so this override always returns null.
            m_browserView.Browser.ExecuteJavaScript(script);
            return null;
        }

        public override void SetProgress(double p_value)
        {
            // The invariant culture keeps a point as the decimal separator, so 12.5 yields
            // setProgress(12.5) even under a culture that writes 12,5.
            var script = String.Format("setProgress({0})", p_value.ToString(CultureInfo.InvariantCulture));
            // DateTime ticks are 100 ns, so the loop below pumps Windows messages for 500 ticks,
            // about 50 microseconds, after the script call.
            var ticks = DateTime.Now.Ticks;
            m_browserView.Browser.ExecuteJavaScript(script);
            do
            {
                Application.DoEvents();
            } while (DateTime.Now.Ticks < ticks + 500);
        }

        /// <summary>
        /// Paces the end of a progress run with three busy waits that pump messages. It waits
        /// 500*1000 ticks (0.05 s) before forcing progress to 100, then 5*1000*1000 ticks (0.5 s)
        /// before calling setFinished with its label and icon class, then 20*1000*1000 ticks (2 s)
        /// afterwards. The caller therefore regains control after roughly 2.55 s.
        /// </summary>
        public override void SetFinished()
        {
            var ticks = DateTime.Now.Ticks;
            do
            {
                Application.DoEvents();
            } while (DateTime.Now.Ticks < ticks + 500 * 1000);
            var script = String.Format("setProgress({0})", 100);
            m_browserView.Browser.ExecuteJavaScript(script);

            ticks = DateTime.Now.Ticks;
            do
            {
                Application.DoEvents();
            } while (DateTime.Now.Ticks < ticks + 5 * 1000 * 1000);
            script = String.Format("setFinished('{0}', '{1}')", "download complete", "icon-check");
            m_browserView.Browser.ExecuteJavaScript(script);

            ticks = DateTime.Now.Ticks;
            do
            {
                Application.DoEvents();
            } while (DateTime.Now.Ticks < ticks + 20 * 1000 * 1000);
        }

        public override bool IsReady()
        {
            return m_isReady;
        }

        /// <summary>
        /// Reads the argument at index as text. A null entry, or a value whose string form matches
        /// "null" through IsEqualTo, gives null. Any exception, such as an index past the end of
        /// the array, is shown in a message box and also yields null; the function classes below
        /// check the argument count before calling.
        /// </summary>
        internal static string GetArg(DotNetBrowser.JSValue[] p_args, int index)
        {
            string jsonString = null;
            try
            {
                if (p_args[index] != null && !p_args[index].ToString().IsEqualTo("null"))
                {
                    jsonString = p_args[index].ToString();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

            return jsonString;
        }
    }

    /// <summary>
    /// Registered in the constructor; forwards the page's ready notification to the base handler,
    /// ignores any arguments, and returns null to the script.
    /// </summary>
    public class ExtProductUpdateView_Ready : BrowserFunction
    {
        private BrowserControlChrome m_parent;

        public ExtProductUpdateView_Ready(BrowserControlChrome p_parent)
        {
            m_parent = p_parent;
        }

        public JSValue invoke(params JSValue[] p_args)
        {
            m_parent.ExtProductUpdateView_Ready();
            return null;
        }
    }

    /// <summary>
    /// Registered by name in the constructor; passes the single argument's text, or null when the
    /// script passes null, to ExtUpdateProducts.
    /// </summary>
    public class ExtUpdateProducts : BrowserFunction
    {
        private BrowserControlChrome m_parent;

        public ExtUpdateProducts(BrowserControlChrome p_parent)
        {
            m_parent = p_parent;
        }

        public JSValue invoke(params JSValue[] p_args)
        {
            // A call with anything other than exactly one argument is ignored, and nothing is
            // forwarded.
            if (p_args.Count() != 1)
            {
                return null;
            }

            var productsJson = BrowserControlChrome.GetArg(p_args, 0);
            m_parent.ExtUpdateProducts(productsJson);
            return null;
        }
    }

    /// <summary>
    /// Set as a window property on each frame load; like ExtUpdateProducts, it forwards one
    /// argument's text and ignores calls with any other count.
    /// </summary>
    public class ExtUpdateBOPC : BrowserFunction
    {
        private BrowserControlChrome m_parent;

        public ExtUpdateBOPC(BrowserControlChrome p_parent)
        {
            m_parent = p_parent;
        }

        public JSValue invoke(params JSValue[] p_args)
        {
            if (p_args.Count() != 1)
            {
                return null;
            }

            var bopcinfoJson = BrowserControlChrome.GetArg(p_args, 0);
            m_parent.ExtUpdateBOPC(bopcinfoJson);
            return null;
        }
    }

    /// <summary>
    /// Installed on window as execute. Only calls with exactly four arguments are forwarded, read
    /// in order as model URL, model name, additional URL and additional name; other counts return
    /// null without effect.
    /// </summary>
    public class ExtExecute : BrowserFunction
    {
        private BrowserControlChrome m_parent;

        public ExtExecute(BrowserControlChrome p_parent)
        {
            m_parent = p_parent;
        }

        public JSValue invoke(params JSValue[] p_args)
        {
            if (p_args.Count() == 4)
            {
                var modelUrl = BrowserControlChrome.GetArg(p_args, 0);
                var modelName = BrowserControlChrome.GetArg(p_args, 1);
                var additionalUrl = BrowserControlChrome.GetArg(p_args, 2);
                var additionalName = BrowserControlChrome.GetArg(p_args, 3);
                m_parent.ExtExecute(modelUrl, modelName, additionalUrl, additionalName);
            }

            return null;
        }
    }

    /// <summary>
    /// Button callback that takes no arguments and ignores any passed; the click is forwarded and
    /// null is returned.
    /// </summary>
    public class ExtProgressDialogOkClick : BrowserFunction
    {
        private BrowserControlChrome m_parent;

        public ExtProgressDialogOkClick(BrowserControlChrome p_parent)
        {
            m_parent = p_parent;
        }

        public JSValue invoke(params JSValue[] p_args)
        {
            m_parent.ExtProgressDialogOkClick();
            return null;
        }
    }

    /// <summary>
    /// Same pattern as ExtProgressDialogOkClick, for the cancel button.
    /// </summary>
    public class ExtProgressDialogCancelClick : BrowserFunction
    {
        private BrowserControlChrome m_parent;

        public ExtProgressDialogCancelClick(BrowserControlChrome p_parent)
        {
            m_parent = p_parent;
        }

        public JSValue invoke(params JSValue[] p_args)
        {
            m_parent.ExtProgressDialogCancelClick();
            return null;
        }
    }

    /// <summary>
    /// Returns a number to the script: the base handler's result when exactly one argument is
    /// passed, otherwise 1 without calling the handler.
    /// </summary>
    public class ExtAddBOPC : BrowserFunction
    {
        private BrowserControlChrome m_parent;

        public ExtAddBOPC(BrowserControlChrome p_parent)
        {
            m_parent = p_parent;
        }

        public JSValue invoke(params JSValue[] p_args)
        {
            uint rc = 1;
            if (p_args.Count() == 1)
            {
                // The JS number is rounded before the cast, and Math.Round rounds midpoints to
                // even, so 2.6 gives 3 but 2.5 gives 2.
                rc = m_parent.ExtAddBOPC((int)Math.Round(p_args[0].GetNumber()));
            }

            return JSValue.Create(rc);
        }
    }

    /// <summary>
    /// Registered by name in the constructor; uses the same argument handling and the same default
    /// result of 1 as ExtAddBOPC.
    /// </summary>
    public class ExtLinkBOPC : BrowserFunction
    {
        private BrowserControlChrome m_parent;

        public ExtLinkBOPC(BrowserControlChrome p_parent)
        {
            m_parent = p_parent;
        }

        public JSValue invoke(params JSValue[] p_args)
        {
            uint rc = 1;
            if (p_args.Count() == 1)
            {
                rc = m_parent.ExtLinkBOPC((int)Math.Round(p_args[0].GetNumber()));
            }

            return JSValue.Create(rc);
        }
    }

    /// <summary>
    /// Registered by name in the constructor; mirrors ExtLinkBOPC, forwarding the rounded number to
    /// ExtUnlinkBOPC.
    /// </summary>
    public class ExtUnlinkBOPC : BrowserFunction
    {
        private BrowserControlChrome m_parent;

        public ExtUnlinkBOPC(BrowserControlChrome p_parent)
        {
            m_parent = p_parent;
        }

        public JSValue invoke(params JSValue[] p_args)
        {
            uint rc = 1;
            if (p_args.Count() == 1)
            {
                rc = m_parent.ExtUnlinkBOPC((int)Math.Round(p_args[0].GetNumber()));
            }

            return JSValue.Create(rc);
        }
    }

    /// <summary>
    /// Installed on window on each frame load; forwards the error dialog close with no arguments.
    /// </summary>
    public class ExtErrorDialogCloseClick : BrowserFunction
    {
        private BrowserControlChrome m_parent;

        public ExtErrorDialogCloseClick(BrowserControlChrome p_parent)
        {
            m_parent = p_parent;
        }

        public JSValue invoke(params JSValue[] p_args)
        {
            m_parent.ExtErrorDialogCloseClick();
            return null;
        }
    }

    /// <summary>
    /// Registered in the constructor; the result-view counterpart of ExtProductUpdateView_Ready.
    /// </summary>
    public class ExtProductUpdateResultView_Ready : BrowserFunction
    {
        private BrowserControlChrome m_parent;

        public ExtProductUpdateResultView_Ready(BrowserControlChrome p_parent)
        {
            m_parent = p_parent;
        }

        public JSValue invoke(params JSValue[] p_args)
        {
            m_parent.ExtProductUpdateResultView_Ready();
            return null;
        }
    }
}
