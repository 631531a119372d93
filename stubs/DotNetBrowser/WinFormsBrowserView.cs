// Stands in for DotNetBrowser's views: a panel that shows the browser's address instead of the page.
using System;
using System.Windows.Forms;
using DotNetBrowser.Events;

namespace DotNetBrowser
{
    /// <summary>A control that shows a browser.</summary>
    public interface BrowserView
    {
        /// <summary>The browser shown.</summary>
        Browser Browser { get; }
    }
}

namespace DotNetBrowser.WinForms
{
    /// <summary>A panel (docked to fill) whose label shows the browser's current address.</summary>
    public class WinFormsBrowserView : Panel, BrowserView
    {
        private readonly Label m_address;

        /// <summary>Shows <paramref name="browser"/>; disposing the view disposes it.</summary>
        public WinFormsBrowserView(Browser browser)
        {
            Browser = browser;
            Dock = DockStyle.Fill;
            m_address = new Label { Dock = DockStyle.Top, AutoSize = false, UseMnemonic = false, Text = browser.URL };
            Controls.Add(m_address);
            browser.StatusChangedEvent += Browser_StatusChangedEvent;
        }

        /// <summary>The browser shown (tests reach the page's side through it).</summary>
        public Browser Browser { get; private set; }

        private void Browser_StatusChangedEvent(object sender, StatusEventArgs e)
        {
            if (!IsDisposed)
            {
                m_address.Text = Browser.URL;
            }
        }

        /// <summary>Releases the view and its browser.</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Browser.StatusChangedEvent -= Browser_StatusChangedEvent;
                Browser.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
