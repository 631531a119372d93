/*
 * Contract for a controller that holds the Revit application, document, active view, selection and
 * a log list, with methods to load and save settings, read and save data, and execute.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using TaltaTor.Models;

namespace TaltaTor.Library
{
    internal interface IController
    {
        UIApplication UiApp { get; set; }
        UIDocument UiDoc { get; set; }
        Document Doc { get; set; }
        View ActiveView { get; set; }
        Selection RvtSelection { get; set; }
        List<LogModel> Logs { get; set; }

        void LoadSettings();
        void SaveSettings();
        void ReadData();
        void SaveData();
        void Execute();
    }
}
