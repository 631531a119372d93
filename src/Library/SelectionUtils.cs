using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

namespace TaltaTor.Library
{
  /// <summary>
  /// Static helpers that wrap FilteredElementCollector to gather elements by category, split into
  /// placed instances and element types.
  /// </summary>
  public class SelectionUtils
  {
    /// <summary>
    /// Returns a list of elements of the specified built in category.
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="bic"></param>
    /// <returns></returns>
    public static List<Element> GetFromModel(Document doc, BuiltInCategory bic)
    {
      // Single category is wrapped in a one-item array so both overloads share the same collector
      // logic.
      return GetFromModel(doc, new[] { bic });
    }

    /// <summary>
    /// Returns a list of elements of all categories in a specified built in category array.
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="bics"></param>
    /// <returns></returns>
    public static List<Element> GetFromModel(Document doc, BuiltInCategory[] bics)
    {
      var ef = new List<ElementFilter>(bics.Count());
      foreach (var bic in bics)
      {
        ef.Add(new ElementCategoryFilter(bic));
      }
      // Categories are OR-combined, so an element in any listed category is returned once.
      // LogicalOrFilter needs at least one filter, so an empty array fails here.
      var elem = new LogicalOrFilter(ef);
      var col = new FilteredElementCollector(doc);
      // WhereElementIsNotElementType keeps placed instances only; the GetAllTypes overloads take
      // the opposite branch and return types.
      col.WherePasses(elem).WhereElementIsNotElementType();
      return col.ToList();
    }

    /// <summary>
    /// Returns a list of elements of the specified category.
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="categoryId"></param>
    /// <returns></returns>
    public static List<Element> GetFromModel(Document doc, ElementId categoryId)
    {
      var ef = new List<ElementFilter>();
      ef.Add(new ElementCategoryFilter(categoryId));
      // A one-filter OR keeps the shape of the array overload; it matches the bare category
      // filter.
      var elem = new LogicalOrFilter(ef);
      var col = new FilteredElementCollector(doc);
      col.WherePasses(elem).WhereElementIsNotElementType();
      return col.ToList();
    }

    /// <summary>
    /// Returns a list of typed elements of all categories in a specified built in category array.
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="bics"></param>
    /// <returns></returns>
    public static List<Element> GetAllTypes(Document doc, BuiltInCategory[] bics)
    {
      var ef = new List<ElementFilter>(bics.Count());
      foreach (var bic in bics)
      {
        ef.Add(new ElementCategoryFilter(bic));
      }
      var elem = new LogicalOrFilter(ef);
      var col = new FilteredElementCollector(doc);
      // Returns element types (family and system types) only, never placed instances.
      col.WherePasses(elem).WhereElementIsElementType();
      return col.ToList();
    }

    /// <summary>
    /// Returns a list of typed elements of the specified category.
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="categoryId"></param>
    /// <returns></returns>
    public static List<Element> GetAllTypes(Document doc, ElementId categoryId)
    {
      var ef = new List<ElementFilter>();
      ef.Add(new ElementCategoryFilter(categoryId));
      var elem = new LogicalOrFilter(ef);
      var col = new FilteredElementCollector(doc);
      col.WherePasses(elem).WhereElementIsElementType();
      return col.ToList();
    }

  }
}
