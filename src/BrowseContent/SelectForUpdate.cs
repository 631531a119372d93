/*
 * Lets the user pick which products, or which product and cloud pairs, to update through a web
 * page in a form. On Shown it builds a product-update or cloud-update URL, depending on
 * IsUpdateCloud. When the page signals ready, UpdateItems are flattened into a ';'-separated
 * string and posted to the page. The page sends the user's choice back through ExtUpdateProducts
 * or ExtUpdateBOPC, which rebuild SelectedUpdateItems and set ProductSelected. In cloud mode, keys
 * join the product guid and the cloud id with SEPARATOR.
 */
using TaltaTor.BrowseContent.Library;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Autodesk.Revit.DB;

namespace TaltaTor.BrowseContent
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SelectForUpdate : Form
    {
        private BrowserControl m_browserControl;

        /// <summary>
        /// Sent to the page as the isSelectionUpdate query value, written 'True' or 'False' by
        /// bool.ToString.
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// Sorted by key. In cloud mode, ExtProductUpdateView_Ready starts a new product group each
        /// time the guid changes between consecutive keys.
        /// </summary>
        public SortedDictionary<string, UpdateBOItem> UpdateItems { get; set; }
        public IDictionary<string, UpdateBOItem> SelectedUpdateItems { get; set; }

        /// <summary>
        /// When True URL for BOPCUpdate is called
        /// </summary>
        public bool IsUpdateCloud { get; set; }

        /// <summary>
        /// Set by either page callback, so code holding this form can tell that a choice arrived.
        /// </summary>
        public bool ProductSelected { get;private set; }
        public bool IsClosed { get; private set; }

        public SelectForUpdate()
        {
            BoForms.Instance.FixDpi();


            InitializeComponent();

            this.Shown += new EventHandler(this.SelectForUpdate_Shown);
            this.FormClosed += new FormClosedEventHandler(this.SelectForUpdate_FormClosed);


            m_browserControl = BrowserControl.Create(this);
            m_browserControl.ExtProductUpdateView_Ready = this.ExtProductUpdateView_Ready;
            m_browserControl.ExtUpdateProducts = this.ExtUpdateProducts;
            m_browserControl.ExtUpdateBOPC = this.ExtUpdateBOPC;

            BoForms.Instance.PlaceForm(this);
        }

        public void DisposeBrowserControl()
        {
            m_browserControl.DisposeBrowser();
        }
        private void SelectForUpdate_Shown(object p_sender, EventArgs p_event)
        {

            SetUrl();
        }

        private void SelectForUpdate_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            IsClosed = true;
        }

        private void SetUrl()
        {
            // With an expired or old token, nothing is set or navigated, so the form stays blank.
            if (Auth.IsTokenExpired() || Auth.IsTokenOld())
            {
                return;
            }

            URLParams url = null;
            if (!IsUpdateCloud)
            {
                // For example, IsSelected true gives a path ending in
                // /CadApplication/ProductUpdate?isSelectionUpdate=True.
                url = Auth.AutoLogon2(Defined.protocol + Defined.portal + @"/CadApplication/ProductUpdate?isSelectionUpdate=" + IsSelected.ToString());
            }
            else
            {
                url = Auth.AutoLogon2(Defined.protocol + Defined.portal + @"/CadApplication/bopcUpdate?isSelectionUpdate=" + IsSelected.ToString());
            }
            m_browserControl.SetUrl(url);
            m_browserControl.Navigate();

        }

        public void ExtProductUpdateView_Ready()
        {
            string bim_ids = string.Empty;
            if (!IsUpdateCloud)
            {
                foreach (var item in UpdateItems)
                {
                    var revUp = item.Value;
                    // In product mode each entry adds 'guid,edition;' and the last ';' is trimmed.
                    // Editions g1 3 and g2 5 give 'g1,3;g2,5', and an empty set gives an empty
                    // string.
                    bim_ids += revUp.ProductGuid + "," + revUp.EditionNumber;
                    bim_ids += ";";

                }
                bim_ids = bim_ids.TrimEnd(';');
            }
            else
            {
                string previousGuid = null;
                foreach (var item in UpdateItems)
                {
                    // Each key must hold a guid and a cloud id joined by SEPARATOR, since
                    // splitted[1] is read.
                    string[] splitted = item.Key.Split(UpdateBOItem.SEPARATOR);
                    string productGuid = splitted[0];
                    string cloudId = splitted[1];
                    UpdateBOItem revUp = item.Value;
                    // A new guid opens a group, with a ';' before it unless it is the first, and
                    // each cloud then appends ',cloud,edition'. Keys g1*7 (edition 2), g1*9
                    // (edition 2) and g2*4 (edition 1) give 'g1,7,2,9,2;g2,4,1'.
                    if (string.IsNullOrEmpty(previousGuid) || !previousGuid.Equals(productGuid))
                    {
                        if (previousGuid != null)
                            bim_ids += ";";
                        bim_ids += productGuid;
                        previousGuid = productGuid;
                    }

                    bim_ids += "," + cloudId + "," + revUp.EditionNumber;
                }
            }

            m_browserControl.InvokeScript("FakePost", bim_ids);
        }
        public void ExtUpdateProducts(string p_products)
        {
            // A fresh dictionary replaces any earlier selection on each call.
            SelectedUpdateItems = new Dictionary<string, UpdateBOItem>();
            foreach (string s in p_products.Split(';'))
            {
                string[] productInfo = s.Split(',');
                try
                {
                    // Each ';'-part must read 'guid,edition,updateAll', for example 'g1,3,true'.
                    // Parts with fewer fields are skipped. A bad number or bool, or a repeated
                    // guid, throws inside the try and drops only that part.
                    if (productInfo.Length >= 3)
                    {
                        UpdateBOItem updateBOItem = new UpdateBOItem();
                        updateBOItem.ProductGuid = productInfo[0];
                        updateBOItem.EditionNumber = int.Parse(productInfo[1]);
                        updateBOItem.UpdateAll = bool.Parse(productInfo[2]);

                        SelectedUpdateItems.Add(updateBOItem.ProductGuid, updateBOItem);
                    }
                }
                catch { }
            }
            // Set even when no part was parsed, so the selection may be empty.
            ProductSelected = true;
        }

        public void ExtUpdateBOPC(string p_products)
        {
            SelectedUpdateItems = new Dictionary<string, UpdateBOItem>();
            foreach (string s in p_products.Split(';'))
            {
                string[] productInfo = s.Split(',');
                try
                {
                    if (productInfo.Length >= 2)
                    {
                        string productGuid = productInfo[0];

                        // Fields after the guid are read in pairs, and only the first of each
                        // pair, the cloud id, is kept. 'g1,7,2,9,2' gives keys g1*7 and g1*9,
                        // matching the format posted by ExtProductUpdateView_Ready.
                        for (int i = 1; i < productInfo.Length; i += 2)
                        {
                            string cloudId = productInfo[i];
                            string key = productGuid + UpdateBOItem.SEPARATOR + cloudId;
                            UpdateBOItem updateBOItem = new UpdateBOItem();
                            updateBOItem.ProductGuid = productGuid;
                            updateBOItem.CloudId = cloudId;
                            // A repeated guid and cloud pair is kept only once.
                            if (!SelectedUpdateItems.ContainsKey(key))
                                SelectedUpdateItems.Add(key, updateBOItem);
                        }
                    }
                }
                catch { }
            }
            ProductSelected = true;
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectForUpdate));
            this.SuspendLayout();
            // 
            // SelectForUpdate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.ClientSize = new System.Drawing.Size(1084, 730);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SelectForUpdate";
            this.Text = "TaltaTor® Update";
            this.ResumeLayout(false);

        }

        #endregion
        private IContainer components;

    }

    /// <summary>
    /// Entry for revit update
    /// </summary>
    public class UpdateBOItem
    {
        /// <summary>
        /// Keys are split on this character, so the guid is the text before the first '*'.
        /// </summary>
        public const char SEPARATOR = '*';
        public string ProductGuid { get; set; }

        public int EditionNumber { get; set; }
        /// <summary>
        /// Used only when updatig cloud
        /// </summary>
        public string CloudId { get; set; }
        public bool UpdateAll { get; set; }

        public Family Family { get; set; }

        public ElementType ElementType { get; set; }
    }
}
