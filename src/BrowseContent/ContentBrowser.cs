/*
 * Hosts the content browsing page in a form and records what the page asks to download. The
 * browser control calls Execute with a model URL and name and an additional URL and name. Execute
 * stores them and sets StartedDownLoad, so code holding this form can read them afterwards.
 * IsClosed turns true when the form closes, and Logout clears the browser cache. Navigation starts
 * only when the form is first shown, so a URL must be set before then.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Web;
using System.IO;
using TaltaTor.BrowseContent.Properties;
using TaltaTor.BrowseContent.Library;
using TaltaTor.Library;

namespace TaltaTor.BrowseContent
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ContentBrowser : Form
    {
        private BrowserControl m_browserControl;
        /// <summary>
        /// Read straight from the browser control each time, so it always reflects the control's
        /// current value.
        /// </summary>
        public string PrevSearchUrl { get { return m_browserControl.PrevSearchUrl; } }

        public string ModelUrl { get; private set; }
        public string ModelName { get; private set; }
        public string AdditionalUrl { get; private set; }
        public string AdditionalName { get; private set; }
        public bool StartedDownLoad { get; private set; }

        public bool IsClosed { get; private set; }

        public bool IsLogout { get; set; }

        public bool StoreUrl { get; set; }

        /// <summary>
        /// The parameterless constructor passes false, so StoreUrl is off by default.
        /// </summary>
        public ContentBrowser() : this(false)
        {
        }

        public ContentBrowser(bool storeUrl)
        {
            BoForms.Instance.FixDpi();

            InitializeComponent();
            BoForms.Instance.PlaceForm(this);

            this.Shown += new EventHandler(this.ContentBrowser_Shown);
            this.FormClosed += new FormClosedEventHandler(this.ContentBrowser_FormClosed);
            // The control is created after InitializeComponent, so it attaches to a form that is
            // already laid out. Execute is then wired as its download callback.
            m_browserControl = BrowserControl.Create(this);
            m_browserControl.ExtExecute = this.Execute;
            this.StoreUrl = storeUrl;
        }

        /// <summary>
        /// Refreshes the URL only when the control is the Chrome variant. Other variants are left
        /// alone.
        /// </summary>
        private void ContentBrowser_Activated(object sender, EventArgs e)
        {
            BrowserControlChrome chromeControl = m_browserControl as BrowserControlChrome;
            if (chromeControl != null)
            {
                chromeControl.GetUrl();
            }
        }

        private void ContentBrowser_FormClosed(object sender, FormClosedEventArgs e)
        {
            IsClosed = true;
        }
        private void ContentBrowser_Shown(object p_sender, EventArgs p_e)
        {
            m_browserControl.Navigate();
        }


        /// <summary>
        /// Each call overwrites all four values. StartedDownLoad stays true once set, since nothing
        /// in this class resets it.
        /// </summary>
        public void Execute(string p_modelUrl, string p_modelName, string p_additionalUrl, string p_additionalName)
        {
            ModelUrl = p_modelUrl;
            ModelName = p_modelName;
            AdditionalUrl = p_additionalUrl;
            AdditionalName = p_additionalName;
            StartedDownLoad = true;
        }

        public void setURL(string p_url)
        {
            m_browserControl.SetUrl(p_url);
        }
        public void setURL(URLParams p_urlParam)
        {
            m_browserControl.SetUrl(p_urlParam);
        }
        /// <summary>
        /// Empty and virtual, so a derived form can supply its own browser release. In this class
        /// it does nothing.
        /// </summary>
        public virtual void DisposeBrowser()
        {
        }

        internal void Logout()
        {
            IsLogout = true;
            // IsLogout is set before the cache is cleared, so the flag is already true while
            // clearing runs.
            m_browserControl.ClearCache();
        }

        internal void DisableBrowser()
        {
            m_browserControl.Disable();
        }

        internal void EnableBrowser()
        {
            m_browserControl.Enable();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ContentBrowser));
            this.SuspendLayout();
            // 
            // ContentBrowser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.ClientSize = new System.Drawing.Size(1084, 730);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ContentBrowser";
            this.Text = "TaltaTor®";
            this.ResumeLayout(false);

        }

        #endregion
        private IContainer components;

    }
}
