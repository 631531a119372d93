/*
 * Collects the products in the active Revit project, or in the current selection, that can be
 * updated. It lets the user pick which of them to update, then rewrites their parameters from a
 * web API: product parameters in one mode, property-set clouds in the other. Construction does the
 * collecting and picking, so IsUpdate can be asked right away. StartUpdate then edits families in
 * their own family documents and element types in the project, and saves and reloads the family
 * documents. ShowUpdateResult shows the per-product outcome that was gathered in the two public
 * result dictionaries. Progress runs from 10 to 90 for the edits and from 90 to 100 for the
 * reload, on a page hosted in the form. A shared stop flag lets a cancel, a closed window or a
 * failed server call end the run between items.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TaltaTor.Library;
using TaltaTor.Library.Extensions;
using TaltaTor.Models;
using TaltaTor.Service.AppApi.Dto;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace TaltaTor.BrowseContent
{
    /// <summary>
    /// The form implements IProgressBar, and DoUpdateBOPC hands `this` to ACBOPCManager. That means
    /// outside code can drive the same bar through SetProgress and can check IsClosed.
    /// </summary>
    [ComVisible(true)]
    public class UpdateProgressBar : System.Windows.Forms.Form, IProgressBar
    {
        /// <summary>
        /// Project document that is updated. Every transaction, EditFamily and LoadFamily call in
        /// this form runs against it.
        /// </summary>
        private Document m_doc;

        /// <summary>
        /// UI document of the project. It is read only for the current selection, which decides
        /// whether collection scans the whole model or just the selected elements.
        /// </summary>
        private UIDocument m_activeDoc;

        /// <summary>
        /// Families whose family documents were opened for editing. It is filled together with
        /// m_famDocs, so the same index points at a family and its document.
        /// </summary>
        private IList<Family> m_families = new List<Family>();

        /// <summary>
        /// Element types whose parameters were changed. Complete uses only its count, to size the
        /// 90..100 step.
        /// </summary>
        private IList<ElementType> m_elementTypes = new List<ElementType>();

        /// <summary>
        /// Family documents that were opened by EditFamily and still wait for Complete to save
        /// them, close them and load them back.
        /// </summary>
        private IList<Document> m_famDocs;

        /// <summary>
        /// Progress position where the current phase starts. The bar sits at start + count * step.
        /// </summary>
        private double m_paramUpdateStart;

        /// <summary>
        /// Progress points added per item in the current phase.
        /// </summary>
        private double m_paramUpdateStep;

        /// <summary>
        /// Number of StepProgress calls since the last ConfigProgress. It also counts calls whose
        /// move was too small to show.
        /// </summary>
        private int m_paramUpdateCount;

        /// <summary>
        /// Set by a cancel click, by closing the collection progress bar, or by a failed server
        /// request. Loops check it between items and skip further edits.
        /// </summary>
        private bool m_stop;

        /// <summary>
        /// Chooses the mode. True updates property-set clouds, false updates product parameters. It
        /// also changes the key layout in m_docBOFamilies and the dialogs shown.
        /// </summary>
        public bool m_updateBOPC;

        /// <summary>
        /// True sends progress through backgroundWorker.ReportProgress. False writes it straight to
        /// the browser control. Complete switches it to false.
        /// </summary>
        private bool m_backGround = true;

        /// <summary>
        /// Becomes true once the browser control reports that the progress page has loaded.
        /// </summary>
        public bool IsDocumentCompleted { get; private set; }

        /// <summary>
        /// Collected products keyed by name, separator and product guid. In cloud mode the cloud id
        /// is added as a third part. It holds both families and element types. Because it is a
        /// SortedDictionary, the keys come out ordered by name first, so every entry of one family
        /// or type is next to the others. DoUpdateBOPC relies on that.
        /// </summary>
        private IDictionary<string, UpdateBOItem> m_docBOFamilies = new SortedDictionary<string, UpdateBOItem>();

        private IDictionary<string, UpdateBOItem> m_docBOTypes = new SortedDictionary<string, UpdateBOItem>();

        /// <summary>
        /// Families picked for a product-mode update.
        /// </summary>
        private IList<Family> m_selectedBOFamilies = new List<Family>();

        /// <summary>
        /// Element types picked for a product-mode update.
        /// </summary>
        private IList<ElementType> m_selectedBOElementTypes = new List<ElementType>();

        /// <summary>
        /// Cloud-mode picks, one entry per family or type and cloud, in the key order of
        /// m_docBOFamilies.
        /// </summary>
        private IList<UpdateBOItem> m_selectedBOPCs;

        /// <summary>
        /// Manager of the item being updated now. It is kept in a field so that Stop can reach an
        /// update that is already running.
        /// </summary>
        private ACFamilyManager m_FamilyManager;

        /// <summary>
        /// Product-mode results keyed by product guid. Only the first result for a guid is kept,
        /// and Complete can later overwrite its error.
        /// </summary>
        public Dictionary<string, ProductUpdateResultItem> m_productUpdateResultList = new Dictionary<string, ProductUpdateResultItem>();

        /// <summary>
        /// Result under construction for the current item. The catch in the element-type loop reads
        /// it.
        /// </summary>
        private ProductUpdateResultItem m_productUpdateResultItem;

        /// <summary>
        /// Cloud-mode results keyed by product guid, with one entry per cloud id.
        /// </summary>
        public Dictionary<string, BopcUpdateResultItem> m_bopcUpdateResultList = new Dictionary<string, BopcUpdateResultItem>();

        private BopcUpdateResultItem m_bopcUpdateResultItem;

        /// <summary>
        /// Last progress value that was shown. Moves of less than one point above it are dropped.
        /// </summary>
        private double m_value;

        private bool m_isClosed;

        /// <summary>
        /// Error text gathered during the run, one message per line. ShowUpdateResult shows it when
        /// it is not empty.
        /// </summary>
        public string m_error = string.Empty;

        /// <summary>
        /// Hosted page that draws the progress bar and sends back load, OK and cancel events.
        /// </summary>
        private BrowserControl m_browserControl;

        private IContainer components;

        private BackgroundWorker backgroundWorker;

        /// <summary>
        /// The order matters. InitializeComponent must run first because it creates
        /// backgroundWorker, whose events are wired next. Collection and the selection dialog run
        /// before the browser control exists.
        /// </summary>
        public UpdateProgressBar(UIDocument p_activeDoc, bool p_updateBOPC)
        {
            InitializeComponent();
            m_activeDoc = p_activeDoc;
            m_doc = p_activeDoc.Document;
            m_updateBOPC = p_updateBOPC;
            m_famDocs = new List<Document>();
            base.Shown += ProgressBar_Shown;
            base.FormClosed += ProgressBar_FormClosed;
            backgroundWorker.ProgressChanged += backgroundWorker_ProgressChanged;
            backgroundWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;
            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.WorkerSupportsCancellation = true;
            // With no control box, the window closes only through the page's OK or cancel
            // callbacks or through code.
            base.ControlBox = false;
            // Runs the whole collect-and-pick step, which shows its own progress bar and selection
            // window and pumps messages until the user chooses. Afterwards IsUpdate reports
            // whether anything was picked.
            SelectFamiliesForUpdate();
            m_browserControl = BrowserControl.Create(this);
            // These callbacks connect page events to this form: load completion sets
            // IsDocumentCompleted, OK closes, and cancel stops and closes.
            m_browserControl.ExtDocumentCompleted = DocumentCompleted;
            m_browserControl.ExtProgressDialogOkClick = ExtProgressDialogOkClick;
            m_browserControl.ExtProgressDialogCancelClick = ExtProgressDialogCancelClick;
            Library.BoForms.Instance.PlaceForm(this);
        }

        /// <summary>
        /// Kept separate from Dispose, which only disposes components. The owner calls this to
        /// release the browser control.
        /// </summary>
        public void DisposeBrowserControl()
        {
            m_browserControl.DisposeBrowser();
        }

        /// <summary>
        /// Navigation waits until the form is shown. The query asks the page for the updating text
        /// and a cancel button, and that button comes back as ExtProgressDialogCancelClick.
        /// AutoLogon2 turns the address into the URL parameters the control navigates with.
        /// </summary>
        private void ProgressBar_Shown(object p_sender, EventArgs p_event)
        {
            string url = Defined.protocol + Defined.portal + "/CadApplication/ProgressDialog?loadingText=Updating&showCancelButton=true&LoadingIcon=icon-refresh";
            URLParams urlParams = Auth.AutoLogon2(url);
            m_browserControl.SetUrl(urlParams);
            m_browserControl.Navigate();
            // Lets the page start loading before the caller goes on.
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// After this flag is set, StepProgress, SetProgress and Finish stop touching the browser
        /// control.
        /// </summary>
        private void ProgressBar_FormClosed(object sender, FormClosedEventArgs e)
        {
            m_isClosed = true;
        }

        public bool IsClosed()
        {
            return m_isClosed;
        }

        public void DocumentCompleted()
        {
            IsDocumentCompleted = true;
        }

        /// <summary>
        /// Runs on the calling thread. It takes one of the two update paths, then runs the
        /// save-and-reload pass, then marks the page finished.
        /// </summary>
        public void StartUpdate()
        {
            if (m_updateBOPC)
            {
                DoUpdateBOPC();
            }
            else
            {
                DoUpdateProduct();
            }
            Complete();
            Finish();
        }

        /// <summary>
        /// Shows the gathered errors first and then the modal result window for the current mode.
        /// The result window gets a reference to the live result dictionary.
        /// </summary>
        public void ShowUpdateResult()
        {
            if (!string.IsNullOrEmpty(m_error))
            {
                ErrorDialog errorDialog = new ErrorDialog();
                errorDialog.Message = m_error;
                errorDialog.Display();
            }
            if (!m_updateBOPC)
            {
                ProductUpdateResult productUpdateResult = new ProductUpdateResult();
                productUpdateResult.ProductUpdateResultList = m_productUpdateResultList;
                productUpdateResult.SetUrl();
                productUpdateResult.ShowDialog();
                productUpdateResult.DisposeBrowserControl();
            }
            else
            {
                BopcUpdateResult bopcUpdateResult = new BopcUpdateResult();
                bopcUpdateResult.BopcUpdateResultList = m_bopcUpdateResultList;
                bopcUpdateResult.SetUrl();
                bopcUpdateResult.ShowDialog();
                bopcUpdateResult.DisposeBrowserControl();
            }
        }

        /// <summary>
        /// The flag alone stops the loops in this form. The family manager gets its own flag so it
        /// can stop partway through an item.
        /// </summary>
        private void Stop()
        {
            m_stop = true;
            if (m_FamilyManager != null)
            {
                m_FamilyManager.Stop = true;
            }
        }

        /// <summary>
        /// Stops before closing, so any family documents that are still open get closed without
        /// saving in Complete and are marked "Cancelled".
        /// </summary>
        public void ExtProgressDialogCancelClick()
        {
            Stop();
            Close();
        }

        /// <summary>
        /// Closes the window without setting the stop flag.
        /// </summary>
        public void ExtProgressDialogOkClick()
        {
            Close();
        }

        /// <summary>
        /// Tells the page the run has ended, unless the user already closed the window.
        /// </summary>
        private void Finish()
        {
            if (!m_isClosed)
            {
                m_browserControl.SetFinished();
            }
        }

        /// <summary>
        /// Handles every value that goes through ReportProgress, from this form and from the family
        /// manager. Values over 100 are clamped. A value that does not rise by at least one point
        /// above m_value is dropped: with 42 shown, a report of 42 or 40 is ignored, and 43 is
        /// shown.
        /// </summary>
        private void backgroundWorker_ProgressChanged(object p_sender, ProgressChangedEventArgs p_event)
        {
            double progress = p_event.ProgressPercentage;
            if (progress > 100.0)
            {
                progress = 100.0;
            }
            if (progress - m_value < 1.0)
            {
                return;
            }
            m_browserControl.SetProgress(progress);
            m_value = progress;
            long ticks = DateTime.Now.Ticks;
            // Pumps messages for a tenth of a second (1,000,000 ticks of 100 ns) so the embedded
            // page can show the new value.
            do
            {
                System.Windows.Forms.Application.DoEvents();
            }
            while (DateTime.Now.Ticks < ticks + 1000000);
        }

        /// <summary>
        /// Saves or closes each edited family document and loads it back into the project, which
        /// takes the progress from 90 to 100. m_famDocs and m_families are filled together in the
        /// same order, so index of one matches the other. After a stop, every remaining item is
        /// marked "Cancelled", and its document is closed without saving and not reloaded.
        /// </summary>
        private void Complete()
        {
            // Called before the loop, ahead of any family being saved into the model folder on the
            // path-less branch.
            ACHelper.CheckModelDir();
            // If no family document was opened, the bar jumps straight to 100, because
            // ConfigProgress with step 0 shows its start value.
            if (m_famDocs.Count == 0)
            {
                ConfigProgress(100.0, 0.0, p_backGround: false);
                return;
            }
            // The last tenth of the bar is split across families and types, but only families step
            // here. For example, with 3 documents and 2 types the step is 2, so the loop ends at
            // 96, and SetProgress(100) closes the gap.
            ConfigProgress(90.0, 10.0 / (m_famDocs.Count + m_elementTypes.Count), p_backGround: false);
            Thread.Sleep(100);
            // Starts at -1 and is raised at the top of the loop, so the continue branches keep it
            // matching m_families.
            int index = -1;
            foreach (Document famDoc in m_famDocs)
            {
                index++;
                if (m_stop)
                {
                    // Closing without saving throws away the edits made to this family.
                    famDoc.Close(false);
                    string productGuid = ACHelper.GetProductGuid(m_doc, m_families[index]);
                    if (m_updateBOPC)
                    {
                        if (m_bopcUpdateResultList.ContainsKey(productGuid))
                        {
                            foreach (CloudUpdateResultItem cloud in m_bopcUpdateResultList[productGuid].clouds)
                            {
                                cloud.error = "Cancelled";
                                cloud.isupdated = false;
                            }
                        }
                        // In cloud mode only the cloud entries are marked, and the product list is
                        // left alone.
                        continue;
                    }
                    if (m_productUpdateResultList.ContainsKey(productGuid))
                    {
                        m_productUpdateResultList[productGuid].error = "Cancelled";
                        m_productUpdateResultList[productGuid].isupdated = false;
                    }
                    continue;
                }
                try
                {
                    // A document with a path is saved to that path on close and loaded from there.
                    // A document without a path is first written into the model folder under its
                    // title.
                    string pathName = famDoc.PathName;
                    if (!string.IsNullOrEmpty(pathName))
                    {
                        famDoc.Close(true);
                        using (Transaction transaction = new Transaction(m_doc, "TaltaTor Update"))
                        {
                            transaction.Start();
                            // The FamilyOption instance is the load-options object Revit asks how
                            // to treat the family that is already in the project.
                            m_doc.LoadFamily(pathName, new FamilyOption(), out Family _);
                            transaction.Commit();
                        }
                        StepProgress();
                    }
                    else
                    {
                        // Revit's SaveAs without options does not overwrite, so an older file of
                        // that name is deleted first.
                        pathName = TaltaTor.Config.Instance.ModelFolder + famDoc.Title;
                        if (File.Exists(pathName))
                        {
                            File.Delete(pathName);
                        }
                        famDoc.SaveAs(pathName);
                        // Closed without saving because SaveAs has just written it to pathName.
                        famDoc.Close(false);
                        using (Transaction transaction = new Transaction(m_doc, "TaltaTor Update"))
                        {
                            transaction.Start();
                            m_doc.LoadFamily(pathName, new FamilyOption(), out Family _);
                            transaction.Commit();
                        }
                        StepProgress();
                    }
                }
                catch (Exception ex)
                {
                    string productGuid = ACHelper.GetProductGuid(m_doc, m_families[index]);
                    if (m_updateBOPC)
                    {
                        if (m_bopcUpdateResultList.ContainsKey(productGuid))
                        {
                            foreach (CloudUpdateResultItem cloud in m_bopcUpdateResultList[productGuid].clouds)
                            {
                                cloud.error = ex.Message;
                                cloud.isupdated = false;
                            }
                        }
                    }
                    else if (m_productUpdateResultList.ContainsKey(productGuid))
                    {
                        m_productUpdateResultList[productGuid].error = ex.Message;
                        m_productUpdateResultList[productGuid].isupdated = false;
                    }
                }
            }
            // m_backGround is false here, so this reaches the browser directly.
            SetProgress(100.0);
        }

        /// <summary>
        /// Runs the save-and-reload pass when the worker raises completion.
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted(object p_sender, RunWorkerCompletedEventArgs p_event)
        {
            Complete();
        }

        /// <summary>
        /// Resets the counter and shows the start value at once. For example, ConfigProgress(10,
        /// 20) shows 10, and the next StepProgress calls show 30, 50, 70 and 90.
        /// </summary>
        private void ConfigProgress(double p_paramUpdateStart, double p_paramUpdateStep, bool p_backGround = true)
        {
            m_paramUpdateStart = p_paramUpdateStart;
            m_paramUpdateStep = p_paramUpdateStep;
            m_paramUpdateCount = 0;
            m_backGround = p_backGround;
            StepProgress();
        }

        /// <summary>
        /// Moves the bar to start + count * step, rounded and clamped to 0..100. A move of less
        /// than one point only advances the counter. After a real move, the loop pumps messages for
        /// a tenth of a second (1,000,000 ticks of 100 ns), so the browser can redraw while the
        /// update holds the UI thread.
        /// </summary>
        private void StepProgress()
        {
            if (m_isClosed)
            {
                return;
            }
            this.SetTopMost(true);
            // Example: start 10, step 80 / 3 = 26.67 and count 1 give 36.67, which is rounded to
            // 37.
            double thresholdHeight = m_paramUpdateStart + m_paramUpdateCount * m_paramUpdateStep;
            thresholdHeight = Math.Round(thresholdHeight);
            if (thresholdHeight > 100.0)
            {
                thresholdHeight = 100.0;
            }
            if (thresholdHeight < 0.0)
            {
                thresholdHeight = 0.0;
            }
            if (thresholdHeight - m_value < 1.0)
            {
                m_paramUpdateCount++;
                return;
            }
            // In the background route the one-point filter of backgroundWorker_ProgressChanged is
            // applied as well.
            if (m_backGround)
            {
                backgroundWorker.ReportProgress((int)thresholdHeight);
            }
            else
            {
                m_browserControl.SetProgress(thresholdHeight);
            }
            m_value = thresholdHeight;
            m_paramUpdateCount++;
            long ticks = DateTime.Now.Ticks;
            do
            {
                System.Windows.Forms.Application.DoEvents();
            }
            while (DateTime.Now.Ticks < ticks + 1000000);
        }

        /// <summary>
        /// In background mode the value is cast to int, so 99.9 is reported as 99, and the filter
        /// runs in backgroundWorker_ProgressChanged. In direct mode the one-point filter runs here.
        /// </summary>
        public void SetProgress(double p_value)
        {
            if (m_isClosed)
            {
                return;
            }
            this.SetTopMost(true);
            if (m_backGround)
            {
                backgroundWorker.ReportProgress((int)p_value);
                return;
            }
            if (p_value - m_value < 1.0)
            {
                return;
            }
            m_browserControl.SetProgress(p_value);
            m_value = p_value;
            long ticks = DateTime.Now.Ticks;
            do
            {
                System.Windows.Forms.Application.DoEvents();
            }
            while (DateTime.Now.Ticks < ticks + 1000000);
        }

        /// <summary>
        /// Updates each selected family in its own family document, then every selected element
        /// type inside a single project transaction. Families and types share the range 10..90 of
        /// the bar, so index counts across both loops.
        /// </summary>
        private void DoUpdateProduct()
        {
            // Nothing is done when no family and no element type was picked.
            if ((m_selectedBOFamilies == null || m_selectedBOFamilies.Count <= 0) && (m_selectedBOElementTypes == null || m_selectedBOElementTypes.Count <= 0))
            {
                return;
            }
            // 80 points are shared by all items. For example, 3 families and 1 type give 20 each,
            // so the bar moves 10, 30, 50, 70, 90.
            ConfigProgress(10.0, 80.0 / (m_selectedBOFamilies.Count + m_selectedBOElementTypes.Count), p_backGround: true);
            int index = 0;
            foreach (Family selectedBOFamily in m_selectedBOFamilies)
            {
                string productGuid = ACHelper.GetProductGuid(m_doc, selectedBOFamily);
                // A family without a product guid only moves the bar and gets no result entry.
                if (productGuid == null)
                {
                    StepProgress();
                    index++;
                    continue;
                }
                m_productUpdateResultItem = new ProductUpdateResultItem();
                m_productUpdateResultItem.productguid = productGuid;
                m_productUpdateResultItem.isupdated = false;
                // The stop flag is checked before the server call. A false result, meaning no
                // server data or an edition that already matches, leaves the product out of the
                // result list.
                if (!m_stop && GetProductParametersInfo(selectedBOFamily, out var famDoc, productGuid, index))
                {
                    // famDoc is null when no edit was needed. The Contains check keeps one
                    // document from being listed twice and keeps m_famDocs and m_families in step.
                    if ((object)famDoc != null && !m_famDocs.Contains(famDoc))
                    {
                        m_famDocs.Add(famDoc);
                        m_families.Add(selectedBOFamily);
                    }
                    // Only the first result per guid is kept. The item counts as updated only if
                    // its error is still null when it is added.
                    if (!m_productUpdateResultList.ContainsKey(productGuid))
                    {
                        m_productUpdateResultList.Add(productGuid, m_productUpdateResultItem);
                        m_productUpdateResultItem.isupdated = m_productUpdateResultItem.error == null;
                    }
                }
                StepProgress();
                index++;
            }
            if (m_selectedBOElementTypes.Count <= 0)
            {
                return;
            }
            // All element-type changes are committed together. An exception for one type gives that
            // type's result its error, and the run goes on with the next type.
            using (Transaction transaction = new Transaction(m_doc))
            {
                transaction.Start("Update System Parameters");
                foreach (ElementType selectedBOElementType in m_selectedBOElementTypes)
                {
                    // Declared outside the try so that the catch can still record the error under
                    // this guid.
                    string productGuid = null;
                    try
                    {
                        productGuid = ACHelper.GetProductGuid(selectedBOElementType);
                        if (productGuid == null)
                        {
                            StepProgress();
                            index++;
                            continue;
                        }
                        m_productUpdateResultItem = new ProductUpdateResultItem();
                        m_productUpdateResultItem.productguid = productGuid;
                        m_productUpdateResultItem.isupdated = false;
                        // The element-type update runs inside the transaction opened above, so its
                        // changes are committed or lost together with the others.
                        if (!m_stop && GetProductParametersInfo(selectedBOElementType, productGuid, index))
                        {
                            m_elementTypes.Add(selectedBOElementType);
                            if (!m_productUpdateResultList.ContainsKey(productGuid))
                            {
                                m_productUpdateResultList.Add(productGuid, m_productUpdateResultItem);
                                m_productUpdateResultItem.isupdated = m_productUpdateResultItem.error == null;
                            }
                        }
                        StepProgress();
                        index++;
                    }
                    catch (Exception ex)
                    {
                        // An exception before the guid was read, or for a guid that is already
                        // recorded, only moves the bar on.
                        if (productGuid != null && !m_productUpdateResultList.ContainsKey(productGuid))
                        {
                            m_productUpdateResultItem.error = ex.Message;
                            m_productUpdateResultList.Add(productGuid, m_productUpdateResultItem);
                        }
                        StepProgress();
                        index++;
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// m_selectedBOPCs holds one entry per property-set cloud, and entries of the same family
        /// or element type follow each other. Cloud ids are gathered until the family or type
        /// changes, and then that family is opened, or that type changed, once with all its ids.
        /// </summary>
        private void DoUpdateBOPC()
        {
            if (m_selectedBOPCs == null || m_selectedBOPCs.Count == 0)
            {
                return;
            }
            // Each cloud entry gets an equal share of the 80 points.
            ConfigProgress(10.0, 80.0 / m_selectedBOPCs.Count, p_backGround: true);
            string productGuid = null;
            List<int> cloudIds = new List<int>();
            Family family = null;
            ElementType elementType = null;
            foreach (UpdateBOItem selectedBOPC in m_selectedBOPCs)
            {
                // Family is null for element-type entries, and two nulls compare equal, so a run
                // of type entries never starts a family change.
                if (selectedBOPC.Family?.Id != family?.Id)
                {
                    if (family != null)
                    {
                        // The family document is opened before the id count is checked, but it is
                        // added to m_famDocs only when ids were gathered and it is not already
                        // there.
                        Document document = m_doc.EditFamily(family);
                        if (cloudIds.Count != 0 && !m_famDocs.Contains(document))
                        {
                            m_famDocs.Add(document);
                            m_families.Add(family);
                            // The guid is read again from the family itself, replacing the one
                            // carried by the entry.
                            productGuid = ACHelper.GetProductGuid(m_doc, family);
                            // The result is recorded before the update with every cloud marked
                            // updated. Complete can later overwrite these with an error or
                            // "Cancelled".
                            AddBopcResult(productGuid, cloudIds);
                            if (!m_stop)
                            {
                                ACBOPCManager.UpdateCloudPropertiesBOPC(family, document, productGuid, cloudIds, this);
                            }
                        }
                        // The ids are cleared at every family change, whether or not the group was
                        // processed.
                        cloudIds = new List<int>();
                    }
                    family = selectedBOPC.Family;
                    productGuid = selectedBOPC.ProductGuid;
                }
                if (selectedBOPC.ElementType?.Id != elementType?.Id)
                {
                    // A type group is processed only if ids were gathered and the run has not been
                    // stopped.
                    if (elementType != null && cloudIds.Count != 0 && !m_stop)
                    {
                        productGuid = ACHelper.GetProductGuid(elementType);
                        AddBopcResult(productGuid, cloudIds);
                        ACBOPCManager.UpdateCloudPropertiesBOPC(elementType, productGuid, cloudIds, this);
                        cloudIds = new List<int>();
                    }
                    elementType = selectedBOPC.ElementType;
                    productGuid = selectedBOPC.ProductGuid;
                }
                try
                {
                    // A cloud id that is not an integer is left out of the group, and the parse
                    // exception is discarded.
                    int cloudId = int.Parse(selectedBOPC.CloudId);
                    cloudIds.Add(cloudId);
                }
                catch
                {
                }
            }
            // Handles the last family group, which the loop never closes.
            if (family != null)
            {
                Document document = m_doc.EditFamily(family);
                if (cloudIds.Count != 0 && !m_famDocs.Contains(document))
                {
                    m_famDocs.Add(document);
                    m_families.Add(family);
                    productGuid = ACHelper.GetProductGuid(m_doc, family);
                    AddBopcResult(productGuid, cloudIds);
                    if (!m_stop)
                    {
                        ACBOPCManager.UpdateCloudPropertiesBOPC(family, document, productGuid, cloudIds, this);
                    }
                }
            }
            // Handles the last element type group in the same way.
            if (elementType != null && !m_stop)
            {
                // Uses the ids gathered since the last reset and the guid last assigned in the
                // loop.
                AddBopcResult(productGuid, cloudIds);
                ACBOPCManager.UpdateCloudPropertiesBOPC(elementType, productGuid, cloudIds, this);
            }
        }

        /// <summary>
        /// Builds one result for a product with each given cloud id marked updated. It is stored
        /// only if the run is not stopped and the guid has no result yet, so the first group for a
        /// guid wins.
        /// </summary>
        private void AddBopcResult(string p_productGuid, List<int> p_cloudIds)
        {
            m_bopcUpdateResultItem = new BopcUpdateResultItem();
            m_bopcUpdateResultItem.productguid = p_productGuid;
            m_bopcUpdateResultItem.clouds = new List<CloudUpdateResultItem>();
            foreach (int cloudId in p_cloudIds)
            {
                CloudUpdateResultItem cloudUpdateResultItem = new CloudUpdateResultItem();
                cloudUpdateResultItem.id = cloudId;
                cloudUpdateResultItem.isupdated = true;
                m_bopcUpdateResultItem.clouds.Add(cloudUpdateResultItem);
            }
            if (!m_stop && !m_bopcUpdateResultList.ContainsKey(p_productGuid))
            {
                m_bopcUpdateResultList.Add(p_productGuid, m_bopcUpdateResultItem);
            }
        }

        /// <summary>
        /// Fills m_docBOFamilies. With no selection it scans every family instance and exportable
        /// type in the project. With a selection it scans only the selected elements. Items whose
        /// guid can be read are added at once, and the rest are kept aside. Their product URLs are
        /// sent in one batch to build a URL-to-guid map, and then they are added with the guid
        /// found there. The first pass uses 0..50 of its own progress bar and the second uses
        /// 50..100. Closing that bar sets m_stop and returns early.
        /// </summary>
        private void CollectBOFamiliesForUpdate()
        {
            double progress = 0.0;
            double step = 100.0;
            ProgressBar progressBar = new ProgressBar
            {
                LoadingText = "Collecting objects to update",
                FinishText = "Collecting complete",
                LoadingIcon = "icon-refresh",
                Caption = "TaltaTor® Update"
            };
            progressBar.ShowProgressbar();
            List<FamilyInstance> instancesWithoutGuid = new List<FamilyInstance>();
            List<ElementType> typesWithoutGuid = new List<ElementType>();
            List<string> productUrls = new List<string>();
            m_docBOFamilies.Clear();
            // An empty selection means the whole model is scanned.
            if (m_activeDoc.ACGetSelectionElements().Count() == 0)
            {
                ElementClassFilter elementClassFilter = new ElementClassFilter(typeof(FamilyInstance));
                ICollection<Element> collection = new FilteredElementCollector(m_doc).WherePasses(elementClassFilter).ToElements();
                List<ElementType> exportableTypes = m_doc.GetExportableTypes();
                // Half the bar is shared across instances and types. With no items the loops do
                // not run, so the step value is never used.
                step = 50.0 / (collection.Count() + exportableTypes.Count());
                foreach (Element item in collection)
                {
                    if (progressBar.IsClosed())
                    {
                        m_stop = true;
                        return;
                    }
                    progress += step;
                    progressBar.SetProgress(progress);
                    FamilyInstance familyInstance = item as FamilyInstance;
                    if (familyInstance != null)
                    {
                        // An instance is known by the product guid of its family. Many instances
                        // of one family fall into one key in addToBOFamilies.
                        string productGuid = ACHelper.GetProductGuid(m_doc, familyInstance.Symbol.Family);
                        if (string.IsNullOrEmpty(productGuid))
                        {
                            instancesWithoutGuid.Add(familyInstance);
                            continue;
                        }
                        addToBOFamilies(productGuid, familyInstance);
                    }
                }
                foreach (ElementType exportableType in exportableTypes)
                {
                    if (progressBar.IsClosed())
                    {
                        m_stop = true;
                        return;
                    }
                    progress += step;
                    progressBar.SetProgress(progress);
                    string productGuid = ACHelper.GetProductGuid(exportableType);
                    if (productGuid.IsEmpty())
                    {
                        typesWithoutGuid.Add(exportableType);
                    }
                    else
                    {
                        addToBOTypes(productGuid, exportableType);
                    }
                }
            }
            else
            {
                // Each selected element gets an equal share of the first half.
                step = 50.0 / m_activeDoc.ACGetSelectionElements().Count();
                foreach (Element selectedElement in m_activeDoc.ACGetSelectionElements())
                {
                    if (progressBar.IsClosed())
                    {
                        m_stop = true;
                        return;
                    }
                    progress += step;
                    progressBar.SetProgress(progress);
                    FamilyInstance familyInstance = selectedElement as FamilyInstance;
                    ElementType elementType = selectedElement.GetElementType();
                    if (familyInstance != null)
                    {
                        string productGuid = ACHelper.GetProductGuid(m_doc, familyInstance.Symbol.Family);
                        if (string.IsNullOrEmpty(productGuid) && familyInstance != null)
                        {
                            instancesWithoutGuid.Add(familyInstance);
                        }
                        else
                        {
                            addToBOFamilies(productGuid, familyInstance);
                        }
                    }
                    else
                    {
                        // A selected element that is neither a family instance nor has a type only
                        // moves the bar.
                        if (elementType == null)
                        {
                            continue;
                        }
                        Category category = selectedElement.Category;
                        // Only elements in exportable categories are looked at for their type's
                        // guid.
                        if (category != null && category.IsExportable())
                        {
                            string productGuid = ACHelper.GetProductGuid(elementType);
                            if (productGuid.IsEmpty())
                            {
                                typesWithoutGuid.Add(elementType);
                            }
                            else
                            {
                                addToBOTypes(productGuid, elementType);
                            }
                        }
                    }
                }
            }
            // The URLs of all items without a guid are gathered first so that one call can resolve
            // them together.
            foreach (FamilyInstance instance in instancesWithoutGuid)
            {
                string productUrl = ACHelper.GetProductUrl(m_doc, instance.Symbol.Family);
                if (!string.IsNullOrEmpty(productUrl))
                {
                    productUrls.Add(productUrl);
                }
            }
            foreach (ElementType elementType in typesWithoutGuid)
            {
                string productUrl = ACHelper.GetProductUrl(elementType);
                if (!productUrl.IsEmpty())
                {
                    productUrls.Add(productUrl);
                }
            }
            ACHelper.BuildProductUrl2GuidDictionary(productUrls);
            // The second half is shared by the deferred items. For example, 4 items give 12.5
            // each, taking the bar from 50 to 100.
            step = 50.0 / (instancesWithoutGuid.Count() + typesWithoutGuid.Count());
            foreach (FamilyInstance instance in instancesWithoutGuid)
            {
                if (progressBar.IsClosed())
                {
                    m_stop = true;
                    return;
                }
                progress += step;
                progressBar.SetProgress(progress);
                // Items without a URL, or whose URL did not map to a guid, are dropped.
                string productUrl = ACHelper.GetProductUrl(m_doc, instance.Symbol.Family);
                if (!string.IsNullOrEmpty(productUrl))
                {
                    string productGuid = ACHelper.ProductUrl2Guid(productUrl);
                    if (!string.IsNullOrEmpty(productGuid))
                    {
                        addToBOFamilies(productGuid, instance);
                    }
                }
            }
            foreach (ElementType elementType in typesWithoutGuid)
            {
                if (progressBar.IsClosed())
                {
                    m_stop = true;
                    return;
                }
                progress += step;
                progressBar.SetProgress(progress);
                string productUrl = ACHelper.GetProductUrl(elementType);
                if (!productUrl.IsEmpty())
                {
                    string productGuid = ACHelper.ProductUrl2Guid(productUrl);
                    if (!productGuid.IsEmpty())
                    {
                        addToBOTypes(productGuid, elementType);
                    }
                }
            }
            progressBar.Finish();
        }

        /// <summary>
        /// In product mode there is one key per family name and guid, and it keeps the lowest
        /// edition number over all instances. For example, instances showing editions 5 and 3 leave
        /// 3. In cloud mode there is one key per family, guid and cloud id, with the edition read
        /// per cloud name. A family without clouds adds nothing in cloud mode.
        /// </summary>
        private void addToBOFamilies(string p_productGuid, FamilyInstance p_familyInst)
        {
            if (!m_updateBOPC)
            {
                int editionNumber = ACHelper.GetBOEditionNumber(p_familyInst.Symbol);
                string key = ((Element)p_familyInst.Symbol.Family).Name + UpdateBOItem.SEPARATOR + p_productGuid;
                if (!m_docBOFamilies.ContainsKey(key))
                {
                    UpdateBOItem updateBOItem = new UpdateBOItem();
                    updateBOItem.ProductGuid = p_productGuid;
                    updateBOItem.EditionNumber = editionNumber;
                    updateBOItem.Family = p_familyInst.Symbol.Family;
                    m_docBOFamilies.Add(key, updateBOItem);
                }
                else if (editionNumber < m_docBOFamilies[key].EditionNumber)
                {
                    m_docBOFamilies[key].EditionNumber = editionNumber;
                }
                return;
            }
            ACBOPCClouds clouds = ACBOPCManager.getBOPCClouds(p_familyInst.Symbol.Family);
            if (clouds == null || clouds.Items.Count == 0)
            {
                return;
            }
            foreach (ACBOPCCloud cloud in clouds.Items)
            {
                string key = ((Element)p_familyInst.Symbol.Family).Name + UpdateBOItem.SEPARATOR + p_productGuid + UpdateBOItem.SEPARATOR + cloud.CloudId;
                int cloudEditionNumber = ACHelper.GetCloudEditionNumber(p_familyInst.Symbol, cloud.Name);
                if (!m_docBOFamilies.ContainsKey(key))
                {
                    UpdateBOItem updateBOItem = new UpdateBOItem();
                    updateBOItem.ProductGuid = p_productGuid;
                    updateBOItem.EditionNumber = cloudEditionNumber;
                    updateBOItem.Family = p_familyInst.Symbol.Family;
                    m_docBOFamilies.Add(key, updateBOItem);
                }
                else if (cloudEditionNumber < m_docBOFamilies[key].EditionNumber)
                {
                    m_docBOFamilies[key].EditionNumber = cloudEditionNumber;
                }
            }
        }

        /// <summary>
        /// Same key scheme as addToBOFamilies, but for an element type. The entry has ElementType
        /// set and Family left null, and it goes into the same dictionary.
        /// </summary>
        private void addToBOTypes(string p_productGuid, ElementType p_elemType)
        {
            if (!m_updateBOPC)
            {
                int editionNumber = ACHelper.GetBOEditionNumber(p_elemType);
                string key = ((Element)p_elemType).Name + UpdateBOItem.SEPARATOR + p_productGuid;
                if (!m_docBOFamilies.ContainsKey(key))
                {
                    UpdateBOItem updateBOItem = new UpdateBOItem();
                    updateBOItem.ProductGuid = p_productGuid;
                    updateBOItem.EditionNumber = editionNumber;
                    updateBOItem.ElementType = p_elemType;
                    m_docBOFamilies.Add(key, updateBOItem);
                }
                else if (editionNumber < m_docBOFamilies[key].EditionNumber)
                {
                    m_docBOFamilies[key].EditionNumber = editionNumber;
                }
                return;
            }
            ACBOPCClouds clouds = ACBOPCManager.getBOPCClouds(p_elemType);
            if (clouds == null || clouds.Items.Count == 0)
            {
                return;
            }
            foreach (ACBOPCCloud cloud in clouds.Items)
            {
                string key = ((Element)p_elemType).Name + UpdateBOItem.SEPARATOR + p_productGuid + UpdateBOItem.SEPARATOR + cloud.CloudId;
                int cloudEditionNumber = ACHelper.GetCloudEditionNumber(p_elemType, cloud.Name);
                if (!m_docBOFamilies.ContainsKey(key))
                {
                    UpdateBOItem updateBOItem = new UpdateBOItem();
                    updateBOItem.ProductGuid = p_productGuid;
                    updateBOItem.EditionNumber = cloudEditionNumber;
                    updateBOItem.ElementType = p_elemType;
                    m_docBOFamilies.Add(key, updateBOItem);
                }
                else if (cloudEditionNumber < m_docBOFamilies[key].EditionNumber)
                {
                    m_docBOFamilies[key].EditionNumber = cloudEditionNumber;
                }
            }
        }

        /// <summary>
        /// Reports whether the selection step picked anything for the current mode.
        /// </summary>
        public bool IsUpdate()
        {
            if (!m_updateBOPC)
            {
                return m_selectedBOFamilies != null && m_selectedBOFamilies.Count > 0 || (m_selectedBOElementTypes != null && m_selectedBOElementTypes.Count > 0);
            }
            return m_selectedBOPCs != null && m_selectedBOPCs.Count > 0;
        }

        /// <summary>
        /// After collection it builds the list for the selection window and waits for the user. It
        /// then turns the chosen rows back into the families and types (product mode) or the
        /// per-cloud entries (cloud mode) that the update loops work through.
        /// </summary>
        private void SelectFamiliesForUpdate()
        {
            m_selectedBOFamilies = new List<Family>();
            CollectBOFamiliesForUpdate();
            // A collection stopped by closing its bar ends here without any message.
            if (m_stop)
            {
                return;
            }
            if (m_docBOFamilies.Count == 0)
            {
                ErrorDialog errorDialog = new ErrorDialog();
                errorDialog.Message = !m_updateBOPC ? Config.NO_UPDATES : Config.NO_PROPERTIES;
                errorDialog.Display();
                return;
            }
            // Dropping the name from the key merges every family or type that shares a guid into
            // one row, or into one row per guid and cloud. The edition comes from the first key in
            // sorted order.
            SortedDictionary<string, UpdateBOItem> updateItems = new SortedDictionary<string, UpdateBOItem>();
            foreach (string key in m_docBOFamilies.Keys)
            {
                // The key parts are name, guid and, in cloud mode, cloud id.
                string productGuid = key.Split(UpdateBOItem.SEPARATOR)[1];
                string updateKey;
                if (!m_updateBOPC)
                {
                    updateKey = productGuid;
                }
                else
                {
                    string cloudId = key.Split(UpdateBOItem.SEPARATOR)[2];
                    updateKey = productGuid + UpdateBOItem.SEPARATOR + cloudId;
                }
                UpdateBOItem updateBOItem = new UpdateBOItem();
                updateBOItem.ProductGuid = productGuid;
                if (m_docBOFamilies.ContainsKey(key))
                {
                    updateBOItem.EditionNumber = m_docBOFamilies[key].EditionNumber;
                    if (!updateItems.ContainsKey(updateKey))
                    {
                        updateItems.Add(updateKey, updateBOItem);
                    }
                }
            }
            SelectForUpdate selectForUpdate = new SelectForUpdate();
            selectForUpdate.UpdateItems = updateItems;
            selectForUpdate.IsSelected = m_activeDoc.ACGetSelectionElements().Count != 0;
            selectForUpdate.IsUpdateCloud = m_updateBOPC;
            // The window is not modal, so this loop pumps messages until a product is chosen or
            // the window is closed.
            selectForUpdate.Show();
            while (!selectForUpdate.ProductSelected && !selectForUpdate.IsClosed)
            {
                System.Windows.Forms.Application.DoEvents();
            }
            // Closing the window without choosing leaves nothing selected.
            if (selectForUpdate.IsClosed)
            {
                return;
            }
            selectForUpdate.Close();
            selectForUpdate.DisposeBrowserControl();
            if (selectForUpdate.SelectedUpdateItems == null || selectForUpdate.SelectedUpdateItems.Count == 0)
            {
                return;
            }
            if (!m_updateBOPC)
            {
                foreach (string key in m_docBOFamilies.Keys)
                {
                    string guid = key.Split(UpdateBOItem.SEPARATOR)[1];
                    if (!selectForUpdate.SelectedUpdateItems.ContainsKey(guid))
                    {
                        continue;
                    }
                    UpdateBOItem selectedItem = selectForUpdate.SelectedUpdateItems[guid];
                    // Without UpdateAll, only the family or type behind this key is added, once.
                    if (!selectedItem.UpdateAll)
                    {
                        if (!m_docBOFamilies.ContainsKey(key) || m_selectedBOFamilies.Contains(m_docBOFamilies[key].Family))
                        {
                            continue;
                        }
                        Family family = m_docBOFamilies[key].Family;
                        ElementType elementType = m_docBOFamilies[key].ElementType;
                        if (family != null)
                        {
                            m_selectedBOFamilies.Add(family);
                        }
                        else if (elementType != null)
                        {
                            m_selectedBOElementTypes.Add(m_docBOFamilies[key].ElementType);
                        }
                        continue;
                    }
                    // With UpdateAll, every family and exportable type in the project with the
                    // chosen guid is added, as long as it also has a key that was collected
                    // earlier.
                    FilteredElementCollector filteredElementCollector = new FilteredElementCollector(m_doc);
                    filteredElementCollector.OfClass(typeof(Family));
                    foreach (Family family in filteredElementCollector.ToElements())
                    {
                        string productGuid = ACHelper.GetProductGuid(m_doc, family);
                        if (!string.IsNullOrEmpty(productGuid) && productGuid.Equals(selectedItem.ProductGuid))
                        {
                            string familyKey = ((Element)family).Name + UpdateBOItem.SEPARATOR + productGuid;
                            if (m_docBOFamilies.ContainsKey(familyKey) && !m_selectedBOFamilies.Contains(m_docBOFamilies[familyKey].Family))
                            {
                                m_selectedBOFamilies.Add(m_docBOFamilies[familyKey].Family);
                            }
                        }
                    }
                    foreach (ElementType exportableType in m_doc.GetExportableTypes())
                    {
                        string productGuid = ACHelper.GetProductGuid(exportableType);
                        if (!productGuid.IsEmpty() && productGuid.Equals(selectedItem.ProductGuid))
                        {
                            string typeKey = ((Element)exportableType).Name + UpdateBOItem.SEPARATOR + productGuid;
                            if (m_docBOFamilies.ContainsKey(typeKey) && !m_selectedBOElementTypes.Contains(m_docBOFamilies[typeKey].ElementType))
                            {
                                m_selectedBOElementTypes.Add(m_docBOFamilies[typeKey].ElementType);
                            }
                        }
                    }
                }
                return;
            }
            // Entries are added in the sorted key order, so all the clouds of one family or type
            // are next to each other for DoUpdateBOPC. Cloud id, edition and UpdateAll come from
            // the chosen row, and the family or type comes from the collected entry.
            m_selectedBOPCs = new List<UpdateBOItem>();
            foreach (string key in m_docBOFamilies.Keys)
            {
                string productGuid = key.Split(UpdateBOItem.SEPARATOR)[1];
                string cloudId = key.Split(UpdateBOItem.SEPARATOR)[2];
                UpdateBOItem updateBOItem = new UpdateBOItem();
                string updateKey = productGuid + UpdateBOItem.SEPARATOR + cloudId;
                if (!selectForUpdate.SelectedUpdateItems.ContainsKey(updateKey) || !m_docBOFamilies.ContainsKey(key))
                {
                    continue;
                }
                UpdateBOItem selectedItem = selectForUpdate.SelectedUpdateItems[updateKey];
                updateBOItem.ProductGuid = selectedItem.ProductGuid;
                updateBOItem.CloudId = selectedItem.CloudId;
                updateBOItem.EditionNumber = selectedItem.EditionNumber;
                updateBOItem.UpdateAll = selectedItem.UpdateAll;
                updateBOItem.Family = m_docBOFamilies[key].Family;
                updateBOItem.ElementType = m_docBOFamilies[key].ElementType;
                m_selectedBOPCs.Add(updateBOItem);
            }
        }

        /// <summary>
        /// Posts a JSON request for one product with a bearer header, reads the JSON reply with
        /// Newtonsoft.Json, and copies each returned object and its parameters into ACObject and
        /// ACParameter. Value starts equal to BIMParameterValue.
        /// </summary>
        private ACObjects GetParametersFromServer(string p_productId)
        {
            ACObjects acObjects = null;
            TaltaTorInfoRequest taltaTorInfoRequest = new TaltaTorInfoRequest();
            taltaTorInfoRequest.AddProduct(p_productId);
            using (WebClient webClient = new WebClient())
            {
                try
                {
                    webClient.Encoding = Encoding.UTF8;
                    webClient.Headers.Add(HttpRequestHeader.Authorization, Auth.GetBearer());
                    webClient.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                    // Any failure here, whether network, HTTP status or JSON, lands in the catch
                    // below.
                    TaltaTorInfoResponse taltaTorInfoResponse = JsonConvert.DeserializeObject<TaltaTorInfoResponse>(webClient.UploadString(new Uri(Defined.apiprotocol + Defined.webapi + Defined.API_POST_PRODUCT_INFO), "POST", taltaTorInfoRequest.GetJson()));
                    acObjects = new ACObjects();
                    foreach (TaltaTor.Service.AppApi.Dto.TaltaTor product in taltaTorInfoResponse.Objects)
                    {
                        ACObject acObject = new ACObject();
                        acObject.ProductId = product.ProductId;
                        acObject.ModifyType = product.ModifyType;
                        acObject.Parameters = new ACParameters();
                        foreach (TaltaTor.Service.AppApi.Dto.BIMParameter parameter in product.Parameters)
                        {
                            ACParameter acParameter = new ACParameter
                            {
                                BIMParameterName = parameter.BIMParameterName,
                                BIMParameterValue = parameter.BIMParameterValue,
                                Modifier = parameter.Modifier,
                                Obsolete = parameter.Obsolete.ToBool(),
                                RevitGroup = parameter.RevitGroup,
                                RevitName = parameter.RevitName,
                                Value = parameter.BIMParameterValue,
                                VariableDescription = parameter.VariableDescription,
                                VariableModifier = parameter.VariableModifier,
                                VariableName = parameter.VariableName,
                                VariableGuid = parameter.VariableGuid,
                                VariableStyle = parameter.VariableStyle,
                                VariableType = parameter.VariableType
                            };
                            acObject.Parameters.Add(acParameter);
                        }
                        acObjects.Add(acObject);
                    }
                }
                catch
                {
                    ErrorDialog errorDialog = new ErrorDialog();
                    errorDialog.Message = Config.NO_CONNECTION;
                    errorDialog.Display();
                    m_stop = true;
                    return null;
                }
            }
            return acObjects;
        }

        /// <summary>
        /// Decides from the edition number alone. Only the first returned object is checked. A
        /// missing first symbol or a missing "Edition number" parameter means update. A reply
        /// without EDITIONNUMBER means no update. Equal text means no update, and any other case
        /// means update. For example, "3" in the project and "4" from the server give true.
        /// </summary>
        private bool NeedParamUpdate(Family p_family, ACObjects p_objects)
        {
            if (p_objects.Count == 0)
            {
                return false;
            }
            ACParameters parameters = p_objects.FirstOrDefault().Parameters;
            FamilySymbol firstFamilySymbol = ACHelper.GetFirstFamilySymbol(m_doc, p_family);
            if (firstFamilySymbol == null)
            {
                return true;
            }
            Parameter parameter = firstFamilySymbol.ACGetParameter("Edition number");
            if (parameter == null)
            {
                return true;
            }
            // A parameter stored as an integer has no string value, so its number is turned into
            // text, for example 3 becomes "3".
            string editionNumber = parameter.AsString();
            if (editionNumber == null)
            {
                editionNumber = parameter.AsInteger().ToString();
            }
            // The name check ignores case, but the value comparison below is exact text. More than
            // one EDITIONNUMBER in the reply makes SingleOrDefault throw.
            ACParameter editionParameter = parameters.SingleOrDefault(p => p.BIMParameterName.ToUpper() == "EDITIONNUMBER");
            if (editionParameter == null || string.IsNullOrEmpty(editionParameter.BIMParameterValue))
            {
                return false;
            }
            if (!string.IsNullOrEmpty(editionNumber) && editionNumber.Equals(editionParameter.BIMParameterValue))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same check as the family version, but it reads the type's own parameter. It returns true
        /// at the end only when the type's edition is not empty by IsEmpty and differs by
        /// IsEqualTo. Otherwise it returns false.
        /// </summary>
        private bool NeedParamUpdate(ElementType p_elementType, ACObjects p_objects)
        {
            if (p_objects.Count > 0)
            {
                ACParameters parameters = p_objects.FirstOrDefault().Parameters;
                Parameter parameter = p_elementType.ACGetParameter("Edition number");
                if (parameter == null)
                {
                    return true;
                }
                string editionNumber = parameter.AsString();
                if (editionNumber == null)
                {
                    editionNumber = parameter.AsInteger().ToString();
                }
                ACParameter editionParameter = parameters.SingleOrDefault(p => p.BIMParameterName.ToUpper() == "EDITIONNUMBER");
                if (editionParameter == null || string.IsNullOrEmpty(editionParameter.BIMParameterValue))
                {
                    return false;
                }
                if (!string.IsNullOrEmpty(editionNumber) && editionNumber.Equals(editionParameter.BIMParameterValue))
                {
                    return false;
                }
                if (!editionNumber.IsEmpty() && !editionNumber.IsEqualTo(editionParameter.BIMParameterValue))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Fetches the server data and, when an update is needed, opens the family document and has
        /// a new manager rewrite its parameters. The manager gets its own slice of the bar, start +
        /// count * step with width step. For example, start 10, step 20 and count 2 give 50..70. On
        /// true the caller queues famDoc for Complete. On false famDoc stays null.
        /// </summary>
        private bool GetProductParametersInfo(Family p_family, out Document p_famDoc, string p_productId, int p_count)
        {
            p_famDoc = null;
            ACObjects parametersFromServer = GetParametersFromServer(p_productId);
            if (parametersFromServer == null || parametersFromServer.Count == 0)
            {
                // A product with no server data adds a line naming it and its guid, and gets no
                // result entry.
                m_error += $"Received no parameter info from the server. Product:'{((Element)p_family).Name}' Guid:'{p_productId}'";
                m_error += Environment.NewLine;
                return false;
            }
            if (!NeedParamUpdate(p_family, parametersFromServer))
            {
                return false;
            }
            p_famDoc = m_doc.EditFamily(p_family);
            m_FamilyManager = new ACFamilyManager(parametersFromServer);
            LogModel.Start("Update", "Begin");
            m_FamilyManager.UpdateParameters(m_doc, p_family, p_famDoc, backgroundWorker, m_paramUpdateStart + p_count * m_paramUpdateStep, m_paramUpdateStep);
            LogModel.End("Update", "End");
            return true;
        }

        /// <summary>
        /// Same as the family version, except that it opens no family document. The manager changes
        /// the type directly in m_doc inside the caller's transaction.
        /// </summary>
        private bool GetProductParametersInfo(ElementType p_elementType, string p_productId, int p_count)
        {
            ACObjects parametersFromServer = GetParametersFromServer(p_productId);
            if (parametersFromServer == null || parametersFromServer.Count == 0)
            {
                m_error += $"Received no parameter info from the server. Product:'{((Element)p_elementType).Name}' Guid:'{p_productId}'";
                m_error += Environment.NewLine;
                return false;
            }
            if (!NeedParamUpdate(p_elementType, parametersFromServer))
            {
                return false;
            }
            m_FamilyManager = new ACFamilyManager(parametersFromServer);
            m_FamilyManager.UpdateParameters(m_doc, p_elementType, backgroundWorker, m_paramUpdateStart + p_count * m_paramUpdateStep, m_paramUpdateStep);
            return true;
        }

        /// <summary>
        /// Disposes the designer components and then the form. The browser control is released
        /// through DisposeBrowserControl instead.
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
        /// Creates backgroundWorker, which the constructor wires right after this call, and sets up
        /// a fixed-size dialog that opens in the middle of the screen.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(TaltaTor.BrowseContent.UpdateProgressBar));
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // UpdateProgressBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1046, 396);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(componentResourceManager.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateProgressBar";
            this.Padding = new System.Windows.Forms.Padding(8);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TaltaTor® Update";
            this.ResumeLayout(false);

        }
    }
}
