/*
 * Shows any given web page in a form. setURL stores a plain or parameterised URL in the browser
 * control, and navigation starts when the form is first shown. Unlike the other browser forms in
 * this namespace, it wires no page callbacks.
 */
using TaltaTor.BrowseContent.Library;
using System;
using System.ComponentModel;
using System.Web;
using System.Windows.Forms;

namespace TaltaTor.BrowseContent
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ContentWebBrowser : Form
    {
        private BrowserControl m_browserControl;

        public ContentWebBrowser()
        {
            BoForms.Instance.FixDpi();

            InitializeComponent();

            m_browserControl = BrowserControl.Create(this);

            this.Shown += new EventHandler(this.ContentWebBrowser_Shown);

            BoForms.Instance.PlaceForm(this);
        }

        void ContentWebBrowser_Shown(object p_sender, EventArgs p_event)
        {
            try
            {

                // Any exception from navigation is caught and shown to the user instead of
                // escaping the Shown event handler.
                m_browserControl.Navigate();

            }
            catch (Exception exc)
            {
                ACHelper.ShowExceptionInfo(exc);
            }
        }

        /// <summary>
        /// Must be called before the form is shown, because navigation happens only in the Shown
        /// handler.
        /// </summary>
        public void setURL(string p_url)
        {
            m_browserControl.SetUrl(p_url);
        }

        public void setURL(URLParams p_url)
        {
            m_browserControl.SetUrl(p_url);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ContentWebBrowser));
            this.SuspendLayout();
            // 
            // ContentWebBrowser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1084, 730);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ContentWebBrowser";
            this.Text = "TaltaTor®";
            this.ResumeLayout(false);

        }

        #endregion
        private IContainer components;
    }
}
