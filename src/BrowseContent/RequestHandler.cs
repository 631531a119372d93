/*
 * Carries a download request into the Revit API context and loads the downloaded content into the
 * active document. Request holds one pending RequestId: Make sets it, and Take reads it and resets
 * it in one atomic step, so each request set from another thread is handled once. Execute sends a
 * Download request to DownloadContent, which reads the URLs stored on CB and runs a download form
 * until it finishes. Depending on the file, it then loads the chosen family types or the whole
 * family, opens a project or template file, or reports an unsupported file. After a successful
 * family load it asks the user to place an instance.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using TaltaTor;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using TaltaTor.Library.Extensions;
using TaltaTor.Library;
namespace TaltaTor.BrowseContent
{
    public class Request
    {
        /// <summary>
        /// The value is kept as an int because Interlocked.Exchange has no overload for enum types.
        /// </summary>
        int m_request = (int)RequestId.None;

        public RequestId Take()
        {
            // Exchange returns the old value and writes None in one step. A second Take before the
            // next Make therefore returns None.
            return (RequestId)Interlocked.Exchange(ref m_request,
              (int)RequestId.None);
        }
        public void Make(RequestId request)
        {
            Interlocked.Exchange(ref m_request, (int)request);
        }
    }
    public static class RequestHandler
    {
        /// <summary>
        /// Has an internal setter, so only this assembly assigns it. DownloadContent reads it when
        /// a Download request is handled.
        /// </summary>
        public static ContentBrowser CB { get; internal set; }
        public static void Execute(UIApplication uiapp, RequestId reqest)
        {
            // Request values other than None and Download match no case and do nothing.
            switch (reqest)
            {
                
                case RequestId.None:
                    {
                        return;  // no request at this time
                    }
                case RequestId.Download:
                    {
                        DownloadContent(uiapp, CB);
                        break;
                    }
            }
        }

        private delegate void DoorOperation(FamilyInstance e);

        private static bool HasExtension(string p_file, string p_extension)
        {
            return string.Equals(Path.GetExtension(p_file), p_extension, StringComparison.OrdinalIgnoreCase);
        }

        private static void DownloadContent(UIApplication uiapp, ContentBrowser cb)
        {
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Document doc = uidoc.Document;


            // When the stored model URL is empty, nothing is downloaded or loaded.
            if (!cb.ModelUrl.IsEmpty())
            {
                var dlpb = new DownloadProgressBar(cb.ModelUrl, cb.ModelName, cb.AdditionalUrl, cb.AdditionalName);
                dlpb.Show();
                // The loop pumps messages on this thread until the progress form reports Finished.
                // FinishIt then runs once.
                while (!dlpb.Finished)
                {
                    System.Windows.Forms.Application.DoEvents();
                }
                dlpb.FinishIt();
                // A download error is shown in a blocking dialog, and the file checks below still
                // run afterwards.
                if (!String.IsNullOrEmpty(dlpb.ErrorMessage))
                {
                    ErrorDialog errorDialog = new ErrorDialog() { Message = dlpb.ErrorMessage };
                    errorDialog.Display();
                }


                if (dlpb.m_downloadedModelFile.Length > 0)
                {
                    // The file name without its extension is matched against existing family
                    // names. The match decides whether the load options treat this as an existing
                    // family; for example, C:\tmp\Door.rfa gives 'Door'.
                    string famName = Path.GetFileNameWithoutExtension(dlpb.m_downloadedModelFile);

                    var namedFamilies = ACHelper.GetFamilies(doc);
                    var existingFamily = namedFamilies.Where(e => e.Name.IsEqualTo(famName)).FirstOrDefault();
                    var loadOptions = OverwriteParameterLoadOptions.GetNewOptions(existingFamily != null);
                    // A non-empty additional file leads to a dialog for choosing type names, and
                    // only those types are loaded.
                    if (dlpb.m_downloadedAdditionalFile.Length > 0)
                    {

                        // Both branches skip loading when the load options are null.
                        if (loadOptions != null)
                        {
                            SpecifyType specifyType = new SpecifyType(dlpb.m_downloadedAdditionalFile);
                            if (specifyType.ShowDialog() == DialogResult.OK)
                            {
                                if (loadOptions != null)
                                {
                                    FamilySymbol familysymbol = null;
                                    // All chosen types load in one transaction. If any load
                                    // throws, the rollback undoes every type loaded so far and the
                                    // error is shown.
                                    using (Transaction t = new Transaction(doc, "MINEKKELLNEV"))
                                    {
                                        try
                                        {
                                            List<string> typeNames = new List<string>();
                                            t.Start();
                                            foreach (string typeName in specifyType.SelectedTypeNameList)
                                            {
                                                // Names are trimmed before loading, so ' Type A '
                                                // loads as 'Type A'.
                                                typeNames.Add(typeName.Trim());
                                            }
                                            foreach (string typeName in typeNames)
                                            {
                                                // familysymbol is overwritten on each pass, so
                                                // placement is offered for the result of the last
                                                // call only.
                                                doc.LoadFamilySymbol(dlpb.m_downloadedModelFile, typeName, loadOptions, out familysymbol);
                                            }
                                            t.Commit();
                                        }
                                        catch (Exception ex)
                                        {
                                            t.RollBack();
                                            new ErrorDialog() { Message = ex.Message }.Display();
                                        }
                                    }
                                    // Any exception from placement is ignored, so the command ends
                                    // quietly.
                                    try
                                    {
                                        if (familysymbol != null)
                                        {
                                            uidoc.PromptForFamilyInstancePlacement(familysymbol);
                                        }
                                    }
                                    catch (Exception)
                                    { }
                                }
                            }
                        }
                    }
                    else
                    {
                        bool famLoad = false;

                        Family fam = null;
                        // Any path that contains '.rfa' anywhere takes the family branch.
                        if (dlpb.m_downloadedModelFile.Contains(".rfa"))
                        {
                            if (loadOptions != null)
                            {


                                using (Transaction trans = new Transaction(doc, "RealLoading"))
                                {
                                    trans.Start();



                                    // When LoadFamily returns false, the family is looked up among
                                    // those found before the load. The lookup matches the family
                                    // name plus '.rfa' to the downloaded file name, so family
                                    // 'Door' matches 'Door.rfa'.
                                    if (doc.LoadFamily(dlpb.m_downloadedModelFile, loadOptions, out fam))
                                    {
                                        famLoad = true;

                                    }
                                    else
                                    {
                                        fam = namedFamilies.Cast<Family>().FirstOrDefault(e => e.Name + ".rfa" == dlpb.m_downloadedModelFileName);
                                        famLoad = fam != null;
                                    }


                                    // The transaction commits in both outcomes.
                                    trans.Commit();
                                }



                            }
                        }
                        else if (HasExtension(dlpb.m_downloadedModelFile, ".rvt") || HasExtension(dlpb.m_downloadedModelFile, ".rte"))
                        {
                            // Project and template files are not loaded into the current document.
                            // They are handed to the shell, which opens them with the associated
                            // application.
                            System.Diagnostics.Process.Start(dlpb.m_downloadedModelFile);
                        }
                        else
                        {
                            new ErrorDialog() { Message = Config.NOT_RFA }.Display();
                        }


                        if (famLoad)
                        {
                            // Only the first type of the loaded family is offered for placement.
                            ElementId symbolId = fam.GetFamilySymbolIds().First();
                            FamilySymbol fSymbol = doc.GetElement(symbolId) as FamilySymbol;



                            if (fSymbol != null)
                            {

                                try
                                {
                                    uidoc.PromptForFamilyInstancePlacement(fSymbol);
                                }
                                catch (Exception)
                                { }
                            }
                        }

                    }
                }
            }
        }


    }
}
