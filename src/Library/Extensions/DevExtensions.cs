using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace TaltaTor.Library.Extensions
{
  /// <summary>
  /// General string and regex helpers used across the library.
  /// </summary>
  public static class DevExtensions
  {
    /// <summary>
    /// Tests if the given string is empty or null.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static bool IsEmpty(this string value)
    {
      return string.IsNullOrEmpty(value);
    }

    /// <summary>
    /// Returns translated string from resx file.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static string Translate(this string value)
    {
      return Localize._(value);
    }

    /// <summary>
    /// Ensures the given string ends with some “suffix”.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="suffix"></param>
    /// <returns></returns>
    public static string EnsureEndsWith(this string value, string suffix)
    {
      if (!value.EndsWith(suffix))
      {
        return value + suffix;
      }
      return value;
    }

    /// <summary>
    /// Ensures the given path string ends with “\”.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static string EnsureEndsWithBackslash(this string value)
    {
      return value.EnsureEndsWith(@"\");
    }

    /// <summary>
    /// Returns if two strings are equal (case insensitive).
    /// </summary>
    /// <param name="s1"></param>
    /// <param name="s2"></param>
    /// <returns></returns>
    public static bool IsEqual(this string s1, string s2)
    {
      // Null-tolerant: two nulls are equal, and null differs from any non-null string.
      return string.Compare(s1, s2, StringComparison.InvariantCultureIgnoreCase) == 0;
    }

    /// <summary>
    /// Converts string to int.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static int ToInt(this string value)
    {
      // Returns 0 when parsing fails or the value is null.
      int i = 0;
      int.TryParse(value, out i);
      return i;
    }

    /// <summary>
    /// Converts string to bool.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static bool ToBool(this string value)
    {
      bool b = false;
      bool.TryParse(value, out b);
      return b;
    }

    /// <summary>
    /// Returns the string between the matched patterns.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    public static string GetBetween(this string value, string x, string y)
    {
      // Finds the first x and the last y, so "a[b]c]" with "[" and "]" gives "b]c". Returns empty
      // when y does not follow x.
      int xi = value.IndexOf(x, StringComparison.InvariantCultureIgnoreCase);
      int xy = value.LastIndexOf(y, StringComparison.InvariantCultureIgnoreCase);

      if (xi == -1 || xi == -1)
      {
        return string.Empty;
      }

      int xxi = xi + x.Length;
      if (xxi < xy)
      {
        return value.Substring(xxi, xy - xxi).Trim();
      }
      return string.Empty;
    }

    /// <summary>
    /// Return string in array otherwise empty.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static string Get(this string[] value, int index)
    {
      if (value.Count() >= index)
      {
        return value[index - 1];
      }
      return string.Empty;
    }

    /// <summary>
    /// Splits string using regex pattern.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="regexPattern"></param>
    /// <returns></returns>
    public static string[] Split(this string value, string regexPattern)
    {
      return value.Split(regexPattern, RegexOptions.None);
    }

    /// <summary>
    /// Splits string using regex pattern.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="regexPattern"></param>
    /// <param name="options"></param>
    /// <returns></returns>
    public static string[] Split(this string value, string regexPattern, RegexOptions options)
    {
      return Regex.Split(value, regexPattern, options);
    }

    /// <summary>
    /// Test if the given string matches the specified pattern.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="regexPattern"></param>
    /// <returns></returns>
    public static bool IsMatchingTo(this string value, string regexPattern)
    {
      return value.IsMatchingTo(regexPattern, RegexOptions.None);
    }

    /// <summary>
    /// Test if the specified string matches the specified pattern.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="regexPattern"></param>
    /// <param name="options"></param>
    /// <returns></returns>
    public static bool IsMatchingTo(this string value, string regexPattern, RegexOptions options)
    {
      return Regex.IsMatch(value, regexPattern, options);
    }

    /// <summary>
    /// Replaces the specified pattern.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="rePattern"></param>
    /// <param name="replaceWith"></param>
    /// <returns></returns>
    public static string ReplaceRex(this string value, string rePattern, string replaceWith)
    {
      // A null replacement is treated as an empty string, which deletes matches.
      return Regex.Replace(value, rePattern, replaceWith ?? "");
    }
  }
}
