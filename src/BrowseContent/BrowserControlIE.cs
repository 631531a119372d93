/*
 * Implements the BrowserControl operations on a WinForms WebBrowser that fills the parent form.
 * Pages reach .NET through window.external, which is the parent form, and .NET reaches pages
 * through Document.InvokeScript. Navigated keeps m_urlParam.Url in step with the loaded address
 * and notifies the base class, while DocumentCompleted raises ExtDocumentCompleted once. Readiness
 * is taken from whether a document exists.
 */
using System;
using System.Text;
using System.Windows.Forms;
using TaltaTor.Library.Extensions;

namespace TaltaTor.BrowseContent
{
    public class BrowserControlIE : BrowserControl
    {
        private WebBrowser m_webBrowser;

        public BrowserControlIE(Form p_parent) : base(p_parent)
        {
            m_webBrowser = new WebBrowser();
            m_webBrowser.Dock = DockStyle.Fill;
            // Scripts in the page see the parent form as window.external, and script error dialogs
            // are suppressed.
            m_webBrowser.ObjectForScripting = m_parent;
            m_webBrowser.ScriptErrorsSuppressed = true;
            m_webBrowser.Navigated += Navigated;
            m_webBrowser.DocumentCompleted += webBrowser_DocumentCompleted;
            m_parent.Controls.Add(m_webBrowser);
        }

        /// <summary>
        /// Raises ExtDocumentCompleted only once; the flag is set only after a handler was present,
        /// so completions with no handler attached leave it unset.
        /// </summary>
        private void webBrowser_DocumentCompleted(object p_sender, EventArgs p_event)
        {
            if (!m_documentCompleted)
            {
                if (ExtDocumentCompleted != null)
                {
                    ExtDocumentCompleted();

                    m_documentCompleted = true;
                }
            }
        }

        private void Navigated(Object p_sender, WebBrowserNavigatedEventArgs p_event)
        {
            m_urlParam.Url = p_event.Url.ToString();
            WebBrowser_Navigated();
        }

        public override void Navigate()
        {
            try
            {
                // POST is used only when both the post data and the extra headers are non-empty;
                // if either is null or empty, the URL is loaded plainly and the other value is
                // dropped. The Uri constructor needs an absolute address, otherwise the exception
                // is shown and swallowed.
                if (String.IsNullOrEmpty(m_urlParam.PostData) || String.IsNullOrEmpty(m_urlParam.ExtraHeaders))
                {
                    m_webBrowser.Navigate(new Uri(m_urlParam.Url));
                }
                else
                {
                    // An empty target frame name loads into the control itself, and the post body
                    // is sent as UTF-8 bytes.
                    m_webBrowser.Navigate(m_urlParam.Url, "", Encoding.UTF8.GetBytes(m_urlParam.PostData),
                        m_urlParam.ExtraHeaders);
                }
            }
            catch (Exception ex)
            {
                ACHelper.ShowExceptionInfo(ex);
            }
        }

        public override void DisposeBrowser()
        {
            m_webBrowser.Dispose();
        }

        public override void ClearCache()
        {
            // Clears cookies only, by loading a javascript: URL in the current page. For each
            // cookie it rewrites a copy for every domain suffix of the host and every path prefix,
            // dated far in the past so it expires. The cache is not touched, and only cookies
            // visible to the current page's script are reached.
            m_webBrowser.Navigate(
                "javascript:void((function(){var a,b,c,e,f;f=0;a=document.cookie.split('; ');for(e=0;e<a.length&&a[e];e++){f++;for(b='.'+location.host;b;b=b.replace(/^(?:%5C.|[^%5C.]+)/,'')){for(c=location.pathname;c;c=c.replace(/.$/,'')){document.cookie=(a[e]+'; domain='+b+'; path='+c+'; expires='+new Date((new Date()).getTime()-1e11).toGMTString());}}}})())");
        }

        public override void Disable()
        {
            if (m_webBrowser != null) m_webBrowser.Enabled = false;
        }

        public override void Enable()
        {
            if (m_webBrowser != null) m_webBrowser.Enabled = true;
        }

        /// <summary>
        /// Returns whatever the page function returns, as converted by the WebBrowser control.
        /// </summary>
        public override object InvokeScript(string scriptName, object[] args)
        {
            return m_webBrowser.Document.InvokeScript(scriptName, args);
        }

        public override void SetProgress(double p_value)
        {
            // The double is passed directly, so no culture formatting is involved; a single
            // DoEvents processes pending messages.
            m_webBrowser.Document.InvokeScript("setProgress", new object[] {p_value});
            Application.DoEvents();
        }

        public override void SetFinished()
        {
            // Progress and finished state are set back to back, then messages are pumped for
            // 10*1000*1000 ticks, one second, before returning.
            m_webBrowser.Document.InvokeScript("setProgress", new object[] {100});
            m_webBrowser.Document.InvokeScript("setFinished", new object[] {"download complete", "icon-check"});
            var ticks = DateTime.Now.Ticks;
            do
            {
                Application.DoEvents();
            } while (DateTime.Now.Ticks < ticks + 10 * 1000 * 1000);
        }

        public override bool IsReady()
        {
            // Ready as soon as a document object exists; the start of a navigation is not tracked.
            return m_webBrowser.Document != null;
        }
    }
}
