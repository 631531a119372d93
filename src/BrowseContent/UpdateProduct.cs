/*
 * Runs a Revit command that logs in, checks the token, and opens an update window on the active
 * document. Once the window's page has loaded, it runs the update and shows the product and
 * property cloud results. Closing the window before then ends the command with nothing updated.
 */
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace TaltaTor.BrowseContent
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.UsingCommandData)]
    public class UpdateProduct : IExternalCommand
    {
        /// <summary>
        /// Updates the chosen products of the active document from the catalogue and shows the
        /// result, as UpdateBOPC does for property clouds.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message,
            ElementSet elements)
        {
            Auth.Login();
            // Passing message by ref lets IsTokenValid set the text Revit reports with a Failed
            // result.
            if (Auth.IsTokenValid(ref message) == false)
            {
                return Result.Failed;
            }

            VersionInfo.SetApplication(commandData.Application.Application);
            UpdateProgressBar updatebar = new UpdateProgressBar(commandData.Application.ActiveUIDocument, false);
            if (updatebar.IsUpdate() == true)
            {
                updatebar.Show();
                // Pumps the message loop so the page's load events can arrive while the command
                // waits.
                while (updatebar.IsDocumentCompleted == false && updatebar.IsClosed() == false)
                {
                    System.Windows.Forms.Application.DoEvents();
                }
                // A window closed before its page loaded counts as a cancel, not a failure.
                if (updatebar.IsClosed() == true)
                {
                    return Result.Succeeded;
                }

                updatebar.StartUpdate();
                updatebar.Close();
                updatebar.DisposeBrowserControl();

                // The result lists are still read from the window after it is closed and its
                // browser disposed.
                Dictionary<string, ProductUpdateResultItem> productUpdateList = updatebar.m_productUpdateResultList;
                Dictionary<string, BopcUpdateResultItem> bopcUpdateList = updatebar.m_bopcUpdateResultList;
                ACHelper.ShowUpdateResult(updatebar.m_updateBOPC, updatebar.m_error, productUpdateList, bopcUpdateList);
            }

            // When IsUpdate is false, no window is shown and the command still succeeds.
            return Result.Succeeded;
        }
    }
}
