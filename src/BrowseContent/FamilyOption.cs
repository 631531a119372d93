/*
 * Family load options that always let the load go ahead: for a family that is already present,
 * parameter values are overwritten, while a shared family is taken from the loaded family and its
 * current values are kept.
 */
using Autodesk.Revit.DB;

namespace TaltaTor.BrowseContent
{
    public class FamilyOption : IFamilyLoadOptions
    {
        public bool OnFamilyFound(bool p_familyInUse, out bool p_overwriteParameterValues)
        {
            p_overwriteParameterValues = true;
            return true;
        }
        public bool OnSharedFamilyFound(Family p_sharedFamily, bool p_familyInUse, out FamilySource p_source, out bool p_overwriteParameterValues)
        {
            p_source = FamilySource.Family;
            p_overwriteParameterValues = false;
            return true;
        }
    }
}
