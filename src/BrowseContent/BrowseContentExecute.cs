using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TaltaTor.Library.Extensions;

namespace TaltaTor.BrowseContent
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.UsingCommandData)]
    public class BrowseContentExecute : IExternalCommand
    {
        /// <summary>
        /// Opens the content portal at the last product shown, else at its start page.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return Execute(commandData, ref message, elements, null);
        }

        /// <summary>
        /// Shows the content browser at p_url until the page calls execute or the window is
        /// closed, then hands the chosen product to RequestHandler for download and placement.
        /// </summary>
        public static Result Execute(ExternalCommandData p_commandData, ref string p_message, ElementSet p_elements, string p_url)
        {
            Auth.Login();
            if (!Auth.IsTokenValid(ref p_message))
            {
                return Result.Failed;
            }
            VersionInfo.SetApplication(p_commandData.Application.Application);

            var url = p_url;
            if (url.IsEmpty())
            {
                url = Config.Instance.LastProductUrl;
            }
            if (url.IsEmpty())
            {
                url = Defined.protocol + Defined.portal;
            }

            var contentBrowser = new ContentBrowser(true);
            contentBrowser.setURL(Auth.AutoLogon2(url));
            contentBrowser.Show();
            while (!contentBrowser.StartedDownLoad && !contentBrowser.IsClosed)
            {
                System.Windows.Forms.Application.DoEvents();
            }
            if (contentBrowser.StoreUrl)
            {
                Config.Instance.LastProductUrl = contentBrowser.PrevSearchUrl;
            }
            contentBrowser.Close();

            if (contentBrowser.StartedDownLoad)
            {
                RequestHandler.CB = contentBrowser;
                RequestHandler.Execute(p_commandData.Application, RequestId.Download);
            }
            return Result.Succeeded;
        }
    }
}
