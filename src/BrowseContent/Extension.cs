/*
 * Adds small helpers as extension methods: two string comparisons, a converter that makes text fit
 * for XML content, and thin wrappers that set a Revit parameter and a form's TopMost flag.
 */
using TaltaTor.Library.Extensions;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using TaltaTor.Library;
using ParameterUtils = TaltaTor.Library.ParameterUtils;

namespace TaltaTor.BrowseContent
{
    public static class Extension
    {
        /// <summary>
        /// Equal under the invariant culture with case ignored; two nulls compare equal.
        /// </summary>
        public static bool EQ(this string first, string second)
        {
            return string.Compare(first, second, StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        /// <summary>
        /// A case-sensitive equality test under the invariant culture; no wildcard or pattern
        /// matching is done.
        /// </summary>
        public static bool Like(this string first, string second)
        {
            return string.Compare(first, second, StringComparison.InvariantCulture) == 0;
        }

        /// <summary>
        /// Keeps only UTF-16 units inside the XML character ranges, so surrogate units, and with
        /// them characters outside the Basic Multilingual Plane, are removed. Typographic dashes,
        /// quotes, primes and the ellipsis are then mapped to ASCII, and the five XML special
        /// characters are escaped last. &amp; is escaped first so the entities added afterwards are
        /// not escaped again: “a” &amp; b becomes &amp;quot;a&amp;quot; &amp;amp; b. Null or empty
        /// input gives an empty string.
        /// </summary>
        public static string StripIllegalXML(this string Content)
        {
            if (string.IsNullOrEmpty(Content))
                return "";

            var sb = new StringBuilder();

            foreach (var c in Content)
            {
                if ((c == 0x9 || c == 0xA || c == 0xD || (c >= 0x20 && c <= 0xD7FF) || (c >= 0xE000 && c <= 0xFFFD)))
                    sb.Append(c);
            }

            return sb.ToString()
                .Replace('–', '-')
                .Replace('—', '-')
                .Replace('―', '-')
                .Replace('‗', '_')
                .Replace('‘', '\'')
                .Replace('’', '\'')
                .Replace('‚', ',')
                .Replace('‛', '\'')
                .Replace('“', '\"')
                .Replace('”', '\"')
                .Replace('„', '\"')
                .Replace("…", "...")
                .Replace('′', '\'')
                .Replace('″', '\"')
                .Replace("`", "\'")
                .Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("\"", "&quot;")
                .Replace("\'", "&apos;");
        }

        /// <summary>
        /// Delegates to ParameterUtils.SetParameter with the text unchanged.
        /// </summary>
        public static void SetParameterValue(this Autodesk.Revit.DB.Parameter p, string value)
        {
            TaltaTor.Library.ParameterUtils.SetParameter(p, value);
        }

        /// <summary>
        /// Sets Form.TopMost so callers can toggle it through an extension call.
        /// </summary>
        public static void SetTopMost(this Form form, bool topMost)
        {
            form.TopMost = topMost;
        }
    }
}
