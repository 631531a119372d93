/*
 * Revit command that opens the property-cloud browser for the single selected object. It signs in
 * first and stops when no valid token exists. It then records the selected family instance, or
 * else the selected element's type, in static fields of ACBOPCManager and builds the page address.
 * It keeps Revit's command running in a DoEvents loop until the window closes, and carries out
 * cloud additions inside that loop.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace TaltaTor.BrowseContent
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.UsingCommandData)]
    public class BrowseBOPC : IExternalCommand
    {
        /// <summary>
        /// Shows the property clouds of the one selected object until the window is closed; a
        /// cloud the page adds is added here, on Revit's thread.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message,
            ElementSet elements)
        {
            Auth.Login();
            if (Auth.IsTokenValid(ref message) == false)
            {
                return Result.Failed;
            }

            VersionInfo.SetApplication(commandData.Application.Application);
            UIDocument uiDoc = commandData.Application.ActiveUIDocument;
            // Without exactly one selected element, the command ends quietly as succeeded.
            if (ACHelper.IsSingleSelection(uiDoc) == false)
            {
                return Result.Succeeded;
            }

            // The selected instance's family, else the selected object's type, carries the clouds.
            FamilyInstance familyInstance = ACHelper.GetFirstSelectedFamilyInstance(uiDoc);
            // These static fields are filled before the URL is built, and the type is recorded
            // only when no family instance was selected.
            ACBOPCManager.m_activeUIDoc = uiDoc;
            ACBOPCManager.m_firstSelFInst = familyInstance;
            ACBOPCManager.m_firstSelElemType = familyInstance == null ? ACHelper.GetFirstSelectedFamilyType(uiDoc) : null;

            string url = ACBOPCManager.getBOPCUrl();
            if (url == null)
            {
                new ErrorDialog() { Message = Config.NO_VALID_URL }.Display();
                return Result.Succeeded;
            }

            BOPCBrowser bopcBrowser = new BOPCBrowser();
            bopcBrowser.setURL(Auth.AutoLogon2(url));
            bopcBrowser.Show();
            // Pumping messages keeps the modeless window responsive while the command still runs.
            // Any add request the page has flagged is then carried out here, inside the command.
            while (bopcBrowser.IsClosed == false)
            {
                System.Windows.Forms.Application.DoEvents();
                if (bopcBrowser.IsExtAddBOPC)
                {
                    bopcBrowser.ExtAddBOPC_Execute(bopcBrowser.BOPCID);
                }
            }
            // The browser control is released only after the window reports it is closed.
            bopcBrowser.DisposeBrowserControl();

            return Result.Succeeded;
        }
    }
}
