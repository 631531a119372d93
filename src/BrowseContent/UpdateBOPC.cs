/*
 * A Revit command that logs in and stops with Failed if the token is not valid. It then stores the
 * active UI document in a static field on ACBOPCManager. If UpdateProgressBar reports that updates
 * exist, the command shows that window and pumps messages until its page finishes loading or the
 * user closes it. Then it runs the update, closes the window, frees its browser and passes the
 * collected results to ACHelper.ShowUpdateResult.
 */
using System.Collections.Generic;
using TaltaTor.BrowseContent;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows.Forms;

namespace TaltaTor.BrowseContent
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.UsingCommandData)]
    public class UpdateBOPC : IExternalCommand
    {
        /// <summary>
        /// Checks the active document for updates and shows the result.
        /// </summary>
        /// <returns> returns adsk result</returns>
        public Result Execute(ExternalCommandData commandData, ref string message,
            ElementSet elements)
        {
            // Login
            Auth.Login();
            // Message is passed by reference so IsTokenValid can fill it; Revit reports it when
            // Failed is returned.
            var tokenRes = Auth.IsTokenValid(ref message);
            if (tokenRes == false)
            {
                return Result.Failed;
            }

            var activeApp = commandData.Application.Application;
            UIApplication uiApp = commandData.Application;
            var uiDoc = uiApp.ActiveUIDocument;

            VersionInfo.SetApplication(activeApp);
            //Set The original document
            ACBOPCManager.m_activeUIDoc = commandData.Application.ActiveUIDocument;
            UpdateProgressBar updatebar = new UpdateProgressBar(uiDoc, true);
            if (updatebar.IsUpdate() == true)
            {
                updatebar.Show();

                // A busy loop driven by DoEvents keeps the window responsive while its page loads.
                // It ends on whichever comes first, loading or closing.
                while (updatebar.IsDocumentCompleted == false && updatebar.IsClosed() == false)
                {
                    System.Windows.Forms.Application.DoEvents();
                }

                // Closing the window before loading ends counts as a cancel and returns Succeeded
                // without updating.
                if (updatebar.IsClosed() == true)
                {
                    return Result.Succeeded;
                }

                // The update runs before the window is closed and its browser disposed; the
                // results are read from its fields afterwards.
                updatebar.StartUpdate();
                updatebar.Close();
                updatebar.DisposeBrowserControl();

                var status = updatebar.m_updateBOPC;
                var error = updatebar.m_error;
                Dictionary<string, ProductUpdateResultItem> productUpdateList = updatebar.m_productUpdateResultList;
                Dictionary<string, BopcUpdateResultItem> bopcUpdateList = updatebar.m_bopcUpdateResultList;
                ACHelper.ShowUpdateResult(status, error, productUpdateList, bopcUpdateList);
            }

            // This is also reached when IsUpdate is false, in which case no window is shown.
            return Result.Succeeded;
        }
    }
}
