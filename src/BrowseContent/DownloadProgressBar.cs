using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TaltaTor.Library.Extensions;

namespace TaltaTor.BrowseContent
{
    /// <summary>
    /// Downloads a product's model file and its type catalogue into the model folder once the
    /// progress page has loaded, showing the progress on the page.
    /// </summary>
    [ComVisible(true)]
    public class DownloadProgressBar : ProgressBar
    {
        private string m_modelUrl;

        private string m_additionalUrl;

        private string m_additionalName;

        /// <summary>
        /// Path of the downloaded model file; "" when none.
        /// </summary>
        public string m_downloadedModelFile = "";

        public string m_downloadedModelFileName;

        /// <summary>
        /// Path of the downloaded type catalogue; "" when none.
        /// </summary>
        public string m_downloadedAdditionalFile = "";

        /// <summary>
        /// True once the download ended, with or without error.
        /// </summary>
        public bool Finished { get; private set; }

        public string ErrorMessage { get; private set; }

        public DownloadProgressBar(string p_modelUrl, string p_modelName, string p_additionalUrl, string p_additionalName)
        {
            m_modelUrl = p_modelUrl;
            m_downloadedModelFileName = p_modelName;
            m_additionalUrl = p_additionalUrl;
            m_additionalName = p_additionalName;
            Caption = "TaltaTor® Download";
            LoadingText = "Downloading";
            LoadingIcon = "icon-cloud-download";
        }

        /// <summary>
        /// The page may report from another thread, so the download starts from the message loop.
        /// </summary>
        public override void DocumentCompleted()
        {
            base.DocumentCompleted();
            BeginInvoke(new MethodInvoker(Download));
        }

        private void Download()
        {
            try
            {
                ACHelper.CheckModelDir();
                m_downloadedModelFile = Download(m_modelUrl, m_downloadedModelFileName, 0, 90);
                if (!m_additionalUrl.IsEmpty())
                {
                    m_downloadedAdditionalFile = Download(m_additionalUrl, m_additionalName, 90, 10);
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                m_downloadedModelFile = "";
                m_downloadedAdditionalFile = "";
            }
            Finished = true;
        }

        /// <summary>
        /// Saves the address with the bearer as p_name in the model folder; "" when the window
        /// was closed meanwhile.
        /// </summary>
        private string Download(string p_url, string p_name, double p_start, double p_share)
        {
            var file = Config.Instance.ModelFolder + p_name;
            var request = WebRequest.Create(p_url);
            request.Headers.Add(HttpRequestHeader.Authorization, Auth.GetBearer());
            using (var response = request.GetResponse())
            using (var input = response.GetResponseStream())
            using (var output = File.Create(file))
            {
                var buffer = new byte[81920];
                long done = 0;
                int read;
                while (!IsClosed() && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    done += read;
                    if (response.ContentLength > 0)
                    {
                        SetProgress(p_start + p_share * done / response.ContentLength);
                    }
                }
            }
            return IsClosed() ? "" : file;
        }

        /// <summary>
        /// Shows the finished page unless the download failed or the window was closed, then
        /// closes the window.
        /// </summary>
        public void FinishIt()
        {
            if (!IsClosed() && ErrorMessage.IsEmpty())
            {
                m_browserControl.SetFinished();
            }
            Close();
            m_browserControl.DisposeBrowser();
        }
    }
}
