/*
 * Request kinds (none or download) plus callback signatures for dialog buttons, browser view
 * events and library actions. The link, unlink and add callbacks take an integer id and return an
 * unsigned result, and the update callbacks pass the products as one string.
 */
namespace TaltaTor.BrowseContent
{
    public enum RequestId
    {
        None,
        Download,
    }

    //Task Requests
    public delegate void ExtErrorDialogCloseClick_Delegate();
    public delegate void ExtProgressDialogCancelClick_Delegate();
    public delegate void ExtProgressDialogCancelOk_Delegate();

    //Browser Requests
    public delegate void ExtDocumentCompleted_Delegate();
    public delegate void ExtProductUpdateView_Ready_Delegate();
    public delegate void ExtProductUpdateResultView_Ready_Delegate();
    public delegate void ExtUpdateProducts_Delegate(string p_products);

    //TaltaTor library
    public delegate uint ExtLinkBOPC_Delegate(int p_bopcId);
    public delegate uint ExtUnlinkBOPC_Delegate(int p_bopcId);
    public delegate uint ExtAddBOPC_Delegate(int p_bopcId);
    public delegate void ExtUpdateBOPC_Delegate(string p_products);
    /// <summary>
    /// Carries two URL and name pairs.
    /// </summary>
    public delegate void ExtExecute_Delegate(string p_modelUrl, string p_modelName, string p_additionalUrl, string p_additionalName);
}
