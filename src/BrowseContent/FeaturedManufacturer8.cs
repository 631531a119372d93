/*
 * A Revit external command that opens the content browser at this class's static Url through
 * BrowseContentExecute.Execute.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace TaltaTor.BrowseContent
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.UsingCommandData)]
    public class FeaturedManufacturer8 : IExternalCommand
        
    {
        /// <summary>
        /// Static, so it holds one value per class, read on each run; null until assigned.
        /// </summary>
        public static string Url { set; get; }

        /// <summary>
        /// Opens the browse content window with the featured manufacturer url
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message,
            ElementSet elements)
        {
            return BrowseContentExecute.Execute(commandData, ref message, elements, Url);
        }
        
    }
}
