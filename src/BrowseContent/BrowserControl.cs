using System;
using System.Windows.Forms;

namespace TaltaTor.BrowseContent
{
    /// <summary>
    /// Embedded browser of a form. Page script calls back through the Ext* fields, which each
    /// form sets to its own handlers.
    /// </summary>
    public abstract class BrowserControl
    {
        protected Form m_parent;

        protected URLParams m_urlParam = new URLParams();

        protected bool m_documentCompleted;

        public ExtExecute_Delegate ExtExecute;
        public ExtAddBOPC_Delegate ExtAddBOPC;
        public ExtLinkBOPC_Delegate ExtLinkBOPC;
        public ExtUnlinkBOPC_Delegate ExtUnlinkBOPC;
        public ExtDocumentCompleted_Delegate ExtDocumentCompleted;
        public ExtProgressDialogCancelOk_Delegate ExtProgressDialogOkClick;
        public ExtProgressDialogCancelClick_Delegate ExtProgressDialogCancelClick;
        public ExtProductUpdateView_Ready_Delegate ExtProductUpdateView_Ready;
        public ExtUpdateProducts_Delegate ExtUpdateProducts;
        public ExtUpdateBOPC_Delegate ExtUpdateBOPC;
        public ExtProductUpdateResultView_Ready_Delegate ExtProductUpdateResultView_Ready;
        public ExtErrorDialogCloseClick_Delegate ExtErrorDialogCloseClick;

        /// <summary>
        /// Last portal address the browser showed, the sign-in page left out.
        /// </summary>
        public string PrevSearchUrl { get; private set; }

        protected BrowserControl(Form p_parent)
        {
            m_parent = p_parent;
        }

        /// <summary>
        /// Adds the browser that RibbonCommands.xml names (CHROME, else Internet Explorer) to the
        /// form. The one-shot ClearCache/ClearCookies of Config are applied to the first one.
        /// </summary>
        public static BrowserControl Create(Form p_parent)
        {
            BrowserControl control;
            if (AppStore.Data.Browser.EQ("CHROME"))
            {
                control = new BrowserControlChrome(p_parent);
            }
            else
            {
                control = new BrowserControlIE(p_parent);
            }

            if (Config.Instance.ClearCache || Config.Instance.ClearCookies)
            {
                Config.Instance.ClearCache = false;
                Config.Instance.ClearCookies = false;
                control.ClearCache();
            }

            return control;
        }

        public void SetUrl(string p_url)
        {
            m_urlParam = new URLParams { Url = p_url };
        }

        public void SetUrl(URLParams p_urlParam)
        {
            m_urlParam = p_urlParam;
        }

        /// <summary>
        /// Called by the subclasses with the navigated address in m_urlParam.Url.
        /// </summary>
        protected void WebBrowser_Navigated()
        {
            var url = m_urlParam.Url;
            if (url.IndexOf(Defined.portal, StringComparison.OrdinalIgnoreCase) >= 0 &&
                url.IndexOf("/account/", StringComparison.OrdinalIgnoreCase) < 0)
            {
                PrevSearchUrl = url;
            }
        }

        public abstract void Navigate();
        public abstract void DisposeBrowser();
        public abstract void ClearCache();
        public abstract void Disable();
        public abstract void Enable();
        public abstract object InvokeScript(string scriptName, params object[] args);
        public abstract void SetProgress(double p_value);
        public abstract void SetFinished();
        public abstract bool IsReady();
    }
}
