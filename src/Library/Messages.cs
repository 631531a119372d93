/*
 * Shows a Revit TaskDialog with a fixed button set and converts the pressed button to a WinForms
 * DialogResult through ToDialogResult. ShowError and ShowInfo show the same buttons and differ
 * only in name. ShowLogText and ShowWarning use a fixed title passed through Translate.
 */
using System.Windows.Forms;
using Autodesk.Revit.UI;
using TaltaTor.Library.Extensions;

namespace TaltaTor.Library
{
	public class Messages
	{
		public static DialogResult ShowYesNo(string largeHeading, string smallExplanation)
		{
			return TaskDialog.Show(largeHeading, smallExplanation, TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No).ToDialogResult();
		}

		public static DialogResult ShowError(string largeHeading, string smallExplanation)
		{
			return TaskDialog.Show(largeHeading, smallExplanation, TaskDialogCommonButtons.Ok).ToDialogResult();
		}

		public static DialogResult ShowInfo(string largeHeading, string smallExplanation)
		{
			return TaskDialog.Show(largeHeading, smallExplanation, TaskDialogCommonButtons.Ok).ToDialogResult();
		}

		public static DialogResult ShowLogText(string msg)
		{
			return TaskDialog.Show("Log Text".Translate(), msg, TaskDialogCommonButtons.Ok).ToDialogResult();
		}

		public static DialogResult ShowWarning(string msg)
		{
			return TaskDialog.Show("Warning".Translate(), msg, TaskDialogCommonButtons.Ok).ToDialogResult();
		}
	}
}
