/*
 * Shows an error message and description as a web page in a form and blocks the caller until the
 * dialog is dismissed. Display shows the form and pumps Windows messages until either the window
 * closes or the page's close callback fires. It then closes the form and disposes the browser.
 * Message and Description must be set before Display, since they are read only when the form is
 * shown.
 */
using TaltaTor.BrowseContent.Library;
using System;
using System.ComponentModel;
using System.Web;
using System.Windows.Forms;

namespace TaltaTor.BrowseContent
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ErrorDialog : Form
    {
        public string Message { get; set; }
        public string Description { get; set; }

        private BrowserControl m_browserControl;

        /// <summary>
        /// Set by the FormClosed event and by the page's close callback. Display's loop ends on
        /// whichever comes first.
        /// </summary>
        private bool m_isClosed;

        public ErrorDialog()
        {
            BoForms.Instance.FixDpi();


            InitializeComponent();

            m_browserControl = BrowserControl.Create(this);
            m_browserControl.ExtErrorDialogCloseClick = this.ExtErrorDialogCloseClick;

            BoForms.Instance.PlaceForm(this);

            this.Shown += new EventHandler(this.ErrorDialog_Shown);
            this.FormClosed += new FormClosedEventHandler(this.ErrorDialog_FormClosed);
        }

        private void ErrorDialog_Shown(object p_sender, EventArgs p_event)
        {
            // With an expired or old token, no URL is set or loaded. The form then shows no page,
            // and the user must close the window to end Display.
            if (Auth.IsTokenExpired() || Auth.IsTokenOld())
            {
                return;
            }

            // Both texts are URL-encoded so that spaces, '&' and '=' in them cannot break the
            // query. A null text adds nothing after its '='.
            URLParams url = Auth.AutoLogon2(Defined.protocol + Defined.portal + @"/CadApplication/ErrorDialog?message=" +
                HttpUtility.UrlEncode(this.Message) + "&description=" + HttpUtility.UrlEncode(this.Description));

            m_browserControl.SetUrl(url);
            m_browserControl.Navigate();
        }
        
        private void ErrorDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            m_isClosed = true;
        }

        public void ExtErrorDialogCloseClick()
        {
            m_isClosed = true;
        }

        public void Display ()
        {
            Show();
            
            // DoEvents keeps the dialog and its browser responsive while this method waits on the
            // same thread.
            while (!m_isClosed)
            {
                System.Windows.Forms.Application.DoEvents();
            }


            // Close runs after the loop even if the window is already closed, and the browser is
            // disposed only after that.
            Close();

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorDialog));
            this.SuspendLayout();
            // 
            // ErrorDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1084, 412);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "ErrorDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TaltaTor®";
            this.ResumeLayout(false);

        }

        #endregion
        private IContainer components;
    }
}
