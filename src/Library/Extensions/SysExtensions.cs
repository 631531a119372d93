/*
 * Maps TaskDialogResult Yes, Ok, No and Cancel to the matching WinForms DialogResult; every other
 * value becomes DialogResult.None.
 */
using System.Windows.Forms;

using Autodesk.Revit.UI;

namespace TaltaTor.Library.Extensions
{
  public static class SysExtensions
  {
    public static DialogResult ToDialogResult(this TaskDialogResult result)
    {
      if (result == TaskDialogResult.Yes) return DialogResult.Yes;
      if (result == TaskDialogResult.Ok) return DialogResult.OK;
      if (result == TaskDialogResult.No) return DialogResult.No;
      if (result == TaskDialogResult.Cancel) return DialogResult.Cancel;

      return DialogResult.None;
    }
  }
}
