// Stand-in for Autodesk Revit API (RevitAPIUI.dll): UI application and documents, selection, commands, ribbon, TaskDialog.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;

namespace Autodesk.Revit.UI
{
    /// <summary>What a command or application reports back to Revit.</summary>
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1
    }

    /// <summary>A command run from a ribbon button.</summary>
    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    /// <summary>An add-in application, told when Revit starts and shuts down.</summary>
    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);

        Result OnShutdown(UIControlledApplication application);
    }

    /// <summary>What Revit hands a command.</summary>
    public class ExternalCommandData
    {
        public UIApplication Application { get; set; }
    }

    /// <summary>The session as the UI sees it; its active document is the application's.</summary>
    public class UIApplication
    {
        public UIApplication(Application application) => Application = application;

        public Application Application { get; }

        public UIDocument ActiveUIDocument => Application.ActiveDocument == null ? null : new UIDocument(Application.ActiveDocument);

        public UIDocument OpenAndActivateDocument(string fileName)
        {
            Application.ActiveDocument = Application.OpenDocumentFile(fileName);
            return new UIDocument(Application.ActiveDocument);
        }
    }

    /// <summary>A document as the UI sees it.</summary>
    public class UIDocument
    {
        public UIDocument(Document document) => Document = document;

        public Document Document { get; }

        public Selection.Selection Selection => new Selection.Selection(Document);

        /// <summary>Places one instance of the symbol, as a user would with one click.</summary>
        public void PromptForFamilyInstancePlacement(FamilySymbol familySymbol) => Document.PlaceInstance(familySymbol);
    }

    /// <summary>The application as add-ins see it at start-up: the ribbon.</summary>
    public class UIControlledApplication
    {
        private readonly HashSet<string> m_tabs = new HashSet<string>();

        /// <summary>Made by the host for a session.</summary>
        public UIControlledApplication(Application application) => ControlledApplication = new ControlledApplication(application);

        public ControlledApplication ControlledApplication { get; }

        public void CreateRibbonTab(string tabName)
        {
            if (!m_tabs.Add(tabName))
            {
                throw new System.ArgumentException("The tab " + tabName + " already exists.");
            }
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName) => new RibbonPanel(panelName);
    }

    /// <summary>A panel of a ribbon tab.</summary>
    public class RibbonPanel
    {
        internal RibbonPanel(string name) => Name = name;

        public string Name { get; }

        public RibbonItem AddItem(RibbonItemData itemData) => new PushButton();

        public void AddSeparator()
        {
        }
    }

    /// <summary>What a ribbon item is made from.</summary>
    public abstract class RibbonItemData
    {
    }

    /// <summary>What a push button is made from: name, text, assembly and command class.</summary>
    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className)
        {
        }
    }

    /// <summary>An item on a ribbon panel.</summary>
    public abstract class RibbonItem
    {
        public string ToolTip { get; set; }

        public ImageSource ToolTipImage { get; set; }

        public bool Enabled { get; set; } = true;

        public void SetContextualHelp(ContextualHelp contextualHelp)
        {
        }
    }

    /// <summary>A button that runs a command.</summary>
    public class PushButton : RibbonItem
    {
        internal PushButton()
        {
        }

        public ImageSource Image { get; set; }

        public ImageSource LargeImage { get; set; }
    }

    /// <summary>Kinds of help an item can point at.</summary>
    public enum ContextualHelpType
    {
        None,
        Url
    }

    /// <summary>The help an item opens on F1.</summary>
    public class ContextualHelp
    {
        public ContextualHelp(ContextualHelpType helpType, string helpPath)
        {
        }
    }

    /// <summary>Buttons a task dialog shows.</summary>
    [System.Flags]
    public enum TaskDialogCommonButtons
    {
        None = 0,
        Ok = 1,
        Yes = 2,
        No = 4,
        Cancel = 8
    }

    /// <summary>The button that closed a task dialog.</summary>
    public enum TaskDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    /// <summary>Revit's message dialog, shown as a Windows Forms message box.</summary>
    public class TaskDialog
    {
        public static TaskDialogResult Show(string title, string mainInstruction, TaskDialogCommonButtons buttons)
        {
            bool yes = buttons.HasFlag(TaskDialogCommonButtons.Yes) || buttons.HasFlag(TaskDialogCommonButtons.No);
            bool cancel = buttons.HasFlag(TaskDialogCommonButtons.Cancel);
            MessageBoxButtons shown = yes ? (cancel ? MessageBoxButtons.YesNoCancel : MessageBoxButtons.YesNo) : (cancel ? MessageBoxButtons.OKCancel : MessageBoxButtons.OK);
            return (TaskDialogResult)(int)MessageBox.Show(mainInstruction, title, shown);
        }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    /// <summary>The elements selected in a document.</summary>
    public class Selection
    {
        private readonly Document m_document;

        internal Selection(Document document) => m_document = document;

        public ICollection<ElementId> GetElementIds() => m_document.SelectionIds.Select(i => new ElementId(i)).ToList();

        public void SetElementIds(ICollection<ElementId> elementIds) => m_document.SelectionIds = elementIds.Select(i => i.IntegerValue).ToList();
    }
}
