using System;
using System.Runtime.InteropServices;
using System.Web;
using System.Windows.Forms;
using TaltaTor.BrowseContent.Library;

namespace TaltaTor.BrowseContent
{
    /// <summary>
    /// Window showing the portal's ProgressDialog page; the page's OK and Cancel close it.
    /// </summary>
    [ComVisible(true)]
    public class ProgressBar : Form, IProgressBar
    {
        protected BrowserControl m_browserControl;

        private bool m_documentCompleted;

        private bool m_isClosed;

        private double m_value;

        public string LoadingText { get; set; }

        /// <summary>
        /// Text the page shows after Finish.
        /// </summary>
        public string FinishText { get; set; }

        /// <summary>
        /// Icon class of the page, e.g. icon-cloud-download.
        /// </summary>
        public string LoadingIcon { get; set; }

        public string Caption
        {
            get { return Text; }
            set { Text = value; }
        }

        public ProgressBar()
        {
            BoForms.Instance.FixDpi();
            ClientSize = new System.Drawing.Size(1046, 396);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            Name = "ProgressBar";
            Shown += ProgressBar_Shown;
            FormClosed += (p_sender, p_event) => m_isClosed = true;
            m_browserControl = BrowserControl.Create(this);
            m_browserControl.ExtDocumentCompleted = DocumentCompleted;
            m_browserControl.ExtProgressDialogOkClick = ExtProgressDialogOkClick;
            m_browserControl.ExtProgressDialogCancelClick = ExtProgressDialogCancelClick;
            BoForms.Instance.PlaceForm(this);
        }

        private void ProgressBar_Shown(object p_sender, EventArgs p_event)
        {
            string url = Defined.protocol + Defined.portal + "/CadApplication/ProgressDialog?loadingText=" + HttpUtility.UrlEncode(LoadingText) +
                "&showCancelButton=true&LoadingIcon=" + HttpUtility.UrlEncode(LoadingIcon);
            m_browserControl.SetUrl(Auth.AutoLogon2(url));
            m_browserControl.Navigate();
        }

        /// <summary>
        /// Shows the window and returns once its page has loaded or the window was closed.
        /// </summary>
        public void ShowProgressbar()
        {
            Show();
            while (!m_documentCompleted && !m_isClosed)
            {
                Application.DoEvents();
            }
        }

        public virtual void DocumentCompleted()
        {
            m_documentCompleted = true;
        }

        public void ExtProgressDialogOkClick()
        {
            Close();
        }

        public void ExtProgressDialogCancelClick()
        {
            Close();
        }

        public bool IsClosed()
        {
            return m_isClosed;
        }

        /// <summary>
        /// Moves the page's bar; ignored once closed or when it moves less than one point.
        /// </summary>
        public void SetProgress(double p_value)
        {
            if (m_isClosed || p_value - m_value < 1.0)
            {
                return;
            }
            m_browserControl.SetProgress(p_value);
            m_value = p_value;
        }

        /// <summary>
        /// Fills the bar and shows FinishText; the user closes the window with the page's OK.
        /// </summary>
        public void Finish()
        {
            if (!m_isClosed)
            {
                m_browserControl.SetProgress(100);
                m_browserControl.InvokeScript("setFinished", FinishText, "icon-check");
            }
        }
    }
}
