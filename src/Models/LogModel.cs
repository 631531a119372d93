/*
 * Log entry holding a message, a level, failing element ids and a file name, with string constants
 * that spell out each property's name.
 */
using System.Collections.Generic;
using System.Reflection;
using Autodesk.Revit.DB;

namespace TaltaTor.Models
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class LogModel
	{
		public const string MESSAGE = "Message";
		public const string MESSAGE_LEVEL = "MessageLevel";
		public const string FAILING_ELEMENT_ID = "FailingElementId";
		public const string FAILING_ELEMENT_IDS = "FailingElementIds";
		public const string FILE_NAME = "FileName";

		public string Message { get; set; }
		public LogLevel MessageLevel { get; set; }
		public ElementId FailingElementId { get; set; }
		public List<ElementId> FailingElementIds { get; set; }
		public string FileName { get; set; }

		/// <summary>
		/// Leaves FailingElementIds null, while the two-argument constructor gives an empty list;
		/// code that adds ids must know which constructor was used.
		/// </summary>
		public LogModel()
		{
		}

		public LogModel(string message, LogLevel messageLevel)
		{
			Message = message;
			MessageLevel = messageLevel;
			FailingElementIds = new List<ElementId>();
		}

        #region Logging

        public static void Start(string className, string part)
        {
        }

        public static void End(string className, string part)
        {
        }

        public static void Logger(string className, System.DateTime start, string part, double diff)
        {
        }

        #endregion
    }
}
