/*
 * Shows the result of updating products as a web page in a form. The caller fills
 * ProductUpdateResultList and calls SetUrl, and showing the form starts navigation. When the
 * page's ready callback arrives, the list values go to the page's FakePost script as a JSON array.
 * Each array item has a guid, an updated flag, and error and warning text.
 */
using TaltaTor.BrowseContent.Library;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Web.Script.Serialization;


namespace TaltaTor.BrowseContent
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ProductUpdateResult : Form
    {
        private BrowserControl m_browserControl;
        /// <summary>
        /// Only the values are posted to the page, so the string keys stay on this side.
        /// </summary>
        public Dictionary<string, ProductUpdateResultItem> ProductUpdateResultList { get; set; }

        public ProductUpdateResult()
        {
            BoForms.Instance.FixDpi();


            InitializeComponent();

            m_browserControl = BrowserControl.Create(this);
            m_browserControl.ExtProductUpdateResultView_Ready = this.ExtProductUpdateResultView_Ready;

            this.Shown += new EventHandler(this.ProductUpdateResult_Shown);
            BoForms.Instance.PlaceForm(this);
        }
        private void ProductUpdateResult_Shown(object p_sender, EventArgs p_event)
        {

            // Navigate uses whatever URL the control holds, so SetUrl must run before the form is
            // shown.
            m_browserControl.Navigate();
        }

        public void SetUrl()
        {
            // With an expired or old token, SetUrl returns without giving the control a URL.
            if (Auth.IsTokenExpired() || Auth.IsTokenOld())
            {
                return;
            }
            URLParams url = Auth.AutoLogon2(Defined.protocol + Defined.portal + @"/cadapplication/productupdateresult");
            m_browserControl.SetUrl(url);
        }

        public void ExtProductUpdateResultView_Ready()
        {
            JavaScriptSerializer oSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            // For example, one item with productguid 'g1' and isupdated true gives
            // [{"productguid":"g1","isupdated":true,"error":null,"warning":null}].
            string data = oSerializer.Serialize(ProductUpdateResultList.Values.ToList());
            m_browserControl.InvokeScript("FakePost", data);
        }

        public void DisposeBrowserControl()
        {
            m_browserControl.DisposeBrowser();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProductUpdateResult));
            this.SuspendLayout();
            // 
            // ProductUpdateResult
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.ClientSize = new System.Drawing.Size(1084, 730);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ProductUpdateResult";
            this.Text = "TaltaTor®";
            this.ResumeLayout(false);

        }

        #endregion
        private IContainer components;
    }

    public class ProductUpdateResultItem
    {
        public string productguid { get; set; }
        public bool isupdated { get; set; }
        public string error { get; set; }
        public string warning { get; set; }
    }
}
