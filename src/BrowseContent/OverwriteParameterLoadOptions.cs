using System.Windows.Forms;
using Autodesk.Revit.DB;
using TaltaTor.Library;

namespace TaltaTor.BrowseContent
{
    /// <summary>
    /// Loads a family over the one in the project, overwriting its parameter values.
    /// </summary>
    public class OverwriteParameterLoadOptions : IFamilyLoadOptions
    {
        /// <summary>
        /// Options for loading a family; when it already exists the user is asked whether its
        /// parameter values may be overwritten, and No gives null (nothing is loaded).
        /// </summary>
        public static OverwriteParameterLoadOptions GetNewOptions(bool p_familyExists)
        {
            if (p_familyExists && Messages.ShowYesNo("Family already exists", "Do you want to overwrite the existing family and its parameter values?") != DialogResult.Yes)
            {
                return null;
            }
            return new OverwriteParameterLoadOptions();
        }

        public bool OnFamilyFound(bool p_familyInUse, out bool p_overwriteParameterValues)
        {
            p_overwriteParameterValues = true;
            return true;
        }

        public bool OnSharedFamilyFound(Family p_sharedFamily, bool p_familyInUse, out FamilySource p_source, out bool p_overwriteParameterValues)
        {
            p_source = FamilySource.Family;
            p_overwriteParameterValues = true;
            return true;
        }
    }
}
