/*
 * A Windows Forms window that hosts a BrowserControl and lets the page inside it add, link or
 * unlink a BOPC by id through three delegates wired in the constructor. Navigation waits until the
 * form is first shown, and FormClosed sets IsClosed so code that shows the form without blocking
 * can poll for it. When the configured browser is "CHROME", adding takes two calls: ExtAddBOPC
 * only records the id and raises IsExtAddBOPC, and ExtAddBOPC_Execute then performs the add and
 * clears the flag.
 */
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using TaltaTor.BrowseContent.Library;
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Autodesk.Revit.UI;
using System.Runtime.InteropServices;
using System.Linq;
using System.Web;


namespace TaltaTor.BrowseContent
{
    /// <summary>
    /// ComVisible(true) exposes the form's public members to COM callers.
    /// </summary>
    [ComVisible(true)]
    public class BOPCBrowser : System.Windows.Forms.Form
    {     
        /// <summary>
        /// Created in the constructor; every public method below reaches the browser through it.
        /// </summary>
        private BrowserControl m_browserControl;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Set only by the FormClosed handler and never reset.
        /// </summary>
        public bool IsClosed { get; private set; }
        /// <summary>
        /// Holds the id from the most recent ExtAddBOPC call.
        /// </summary>
        public int BOPCID { get; private set; }
        /// <summary>
        /// True only after an ExtAddBOPC call on the CHROME path, until either add method runs
        /// again and clears it.
        /// </summary>
        public bool IsExtAddBOPC { get; private set; }

        public BOPCBrowser()
        {
            BoForms.Instance.FixDpi();
            InitializeComponent();
            m_browserControl = BrowserControl.Create(this);
            // Hands the three callbacks to the browser control so page actions reach ACBOPCManager
            // with a BOPC id.
            m_browserControl.ExtAddBOPC = new ExtAddBOPC_Delegate(ExtAddBOPC);
            m_browserControl.ExtLinkBOPC = new ExtLinkBOPC_Delegate(ExtLinkBOPC);
            m_browserControl.ExtUnlinkBOPC = new ExtUnlinkBOPC_Delegate(ExtUnlinkBOPC);
            // Loading is deferred to Shown, so nothing is fetched until the window is visible.
            this.Shown += BOPCBrowser_Shown;
            this.FormClosed += BOPCBrowser_FormClosed;
            BoForms.Instance.PlaceForm(this);
        }

        private void BOPCBrowser_Shown(object sender, EventArgs e)
        {
            this.m_browserControl.Navigate();
        }

        private void BOPCBrowser_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            this.IsClosed = true;
        }

        /// <summary>
        /// Method for Setting of URL for ACC
        /// </summary>
        public void setURL(string p_url)
        {
            // The string overload passes the address straight to the browser control.
            m_browserControl.SetUrl(p_url);
        }

        /// <summary>
        /// Method for Setting of URL for Featured Manufacturer
        /// </summary>
        public void setURL(URLParams p_url)
        {
            // The URLParams overload is turned into an address by the browser control.
            m_browserControl.SetUrl(p_url);

        }

        /// <summary>
        /// Add a BOPC from a browser
        /// </summary>
        public uint ExtAddBOPC(int p_bopcId)
        {
            // Stays 0 when nothing is added here, which covers the whole CHROME path.
            uint result = 0;

            IsExtAddBOPC = false;
            this.BOPCID = p_bopcId;

            // ToUpper makes the comparison ignore case, so "chrome" and "Chrome" both match.
            if (AppStore.Data.Browser.ToUpper().Equals("CHROME"))
            {
                IsExtAddBOPC = true;
            }
            else
            {
                // For any other browser value the BOPC is added at once and ACBOPCManager's result
                // is returned.
                result = ACBOPCManager.addBOPC(p_bopcId);
            }


            return result;
        }

        /// <summary>
        /// Add a BOPC from a browser that will be executed from Jscript 
        /// after ExtAddBOPC fires
        /// </summary>
        public uint ExtAddBOPC_Execute(int p_bopcId)
        {
            uint result = 0;

            // The flag is cleared whether or not an add happens.
            IsExtAddBOPC = false;

            // Only the CHROME path adds here; other browsers already added in ExtAddBOPC and get
            // 0. With "Chrome", ExtAddBOPC(42) returns 0 with the flag set, then
            // ExtAddBOPC_Execute(42) adds 42.
            if (AppStore.Data.Browser.ToUpper().Equals("CHROME"))
            {
                result = ACBOPCManager.addBOPC(p_bopcId);               
            }
            
            return result;
        }

        /// <summary>
        /// Links a BOPC
        /// </summary>
        /// <param name="p_bopcId"></param>
        /// <returns></returns>
        public uint ExtLinkBOPC(int p_bopcId)
        {
            // The same linkBOPC call as unlinking, with true to link.
            return ACBOPCManager.linkBOPC(p_bopcId, true);
        }

        /// <summary>
        /// Unlinks a BOPC
        /// </summary>
        /// <param name="p_bopcId"></param>
        /// <returns></returns>
        public uint ExtUnlinkBOPC(int p_bopcId)
        {
            // False selects unlinking.
            return ACBOPCManager.linkBOPC(p_bopcId, false);
        }

        public void DisposeBrowserControl()
        {
            // The Dispose override below does not call this, so the browser is released only
            // through this method.
            this.m_browserControl.DisposeBrowser();
        }

        /// <summary>
        /// Component cleanup
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Initializes the form layout
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BOPCBrowser));
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;           
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.ClientSize = new System.Drawing.Size(1084, 662);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "BOPCBrowser";
            this.Text = "TaltaTor®";
            this.ResumeLayout(false);

        }
    }
}
