using System;
using System.Collections.Generic;
using System.Linq;
using TaltaTor.BrowseContent;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TaltaTor.Library.Extensions;

namespace TaltaTor.Library.Extensions
{
  /// <summary>
  /// Revit element and view helpers for categories, parameters and lookups.
  /// </summary>
  public static class RvtExtensions
  {
    /// <summary>
    /// Checks if the category is exportable to TaltaTor.
    /// </summary>
    /// <param name="cat"></param>
    /// <returns></returns>
    public static bool IsExportable(this Category cat)
    {
      if (cat == null) return false;

      // The switch relies on the category hash code being its built-in category id; a custom
      // category never matches.
      switch (cat.GetHashCode())
      {
        case (int)BuiltInCategory.OST_Ceilings:
        case (int)BuiltInCategory.OST_Floors:
        case (int)BuiltInCategory.OST_RailingSystem:
        case (int)BuiltInCategory.OST_Roofs:
        case (int)BuiltInCategory.OST_Stairs:
        case (int)BuiltInCategory.OST_StairsRailing:
        case (int)BuiltInCategory.OST_Walls:
          return true;
      }

      return false;
    }

    /// <summary>
    /// Gets all the exportable type elements to TaltaTor.
    /// </summary>
    /// <param name="doc"></param>
    /// <returns></returns>
    public static List<ElementType> GetExportableTypes(this Document doc)
    {
      return ACHelper.GetTypes(
        doc,
        new[]
        {
          BuiltInCategory.OST_Ceilings,
          BuiltInCategory.OST_Floors,
          BuiltInCategory.OST_RailingSystem,
          BuiltInCategory.OST_Roofs,
          BuiltInCategory.OST_Stairs,
          BuiltInCategory.OST_StairsRailing,
          BuiltInCategory.OST_Walls
        }
      );
    }

    /// <summary>
    /// Returns parameter value to string.
    /// </summary>
    /// <param name="p"></param>
    /// <returns></returns>
    public static string P2S(this Parameter p)
    {
      // Text values come first. Numeric or id parameters fall back to their formatted display
      // string.
      var value = string.Empty;
      if (p != null)
      {
        value = p.AsString();
      }
      if (p != null && value.IsEmpty())
      {
        value = p.AsValueString();
      }
      return value ?? string.Empty;
    }

    /// <summary>
    /// Returns element family and type parameter as string.
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    public static string GetFamilyAndType(this Element element)
    {
      if (element != null)
      {
        return element.get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM).P2S();
      }

      return string.Empty;
    }

    /// <summary>
    /// Returns element family parameter as string.
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    public static string GetFamilyName(this Element element)
    {
      if (element != null)
      {
        return element.get_Parameter(BuiltInParameter.ELEM_FAMILY_PARAM).P2S();
      }

      return string.Empty;
    }

    /// <summary>
    /// Returns element category name as string.
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    public static string GetCategoryName(this Element element)
    {
      if (element != null && element.Category != null)
      {
        return element.Category.Name;
      }

      return string.Empty;
    }

    /// <summary>
    /// Returns element type parameter as string.
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    public static string GetTypeName(this Element element)
    {
      if (element != null)
      {
        return element.get_Parameter(BuiltInParameter.ELEM_TYPE_PARAM).P2S();
      }

      return string.Empty;
    }

    /// <summary>
    /// Returns element description parameter as string.
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    public static string GetDescription(this Element element)
    {
      if (element != null)
      {
        return element.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).P2S();
      }

      return string.Empty;
    }

    /// <summary>
    /// Returns element cost value.
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    public static double GetCost(this Element element)
    {
      if (element != null)
      {
        var param = element.get_Parameter(BuiltInParameter.ALL_MODEL_COST);
        if (param != null)
        {
          // Raw double in internal units, or 0 when the element or parameter is missing.
          return param.AsDouble();
        }
      }

      return 0;
    }

    /// <summary>
    /// Returns element product url parameter as string.
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    public static string GetUrl(this Element element)
    {
      if (element != null)
      {
        // A parameter named "Product data url" takes precedence over the built-in model URL.
        var param = element.GetParameterByName("Product data url");
        if (param == null)
        {
          param = element.get_Parameter(BuiltInParameter.ALL_MODEL_URL);
        }

        return param.P2S();
      }

      return string.Empty;
    }

    /// <summary>
    /// Returns element product guid parameter as string.
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    public static string GetProductGuid(this Element element)
    {
      if (element != null)
      {
        // Read from the element's type, not the instance; elements without a type give empty.
        return element.GetObjectType().GetParameterByName("Product Guid").P2S();
      }

      return string.Empty;
    }

    /// <summary>
    /// Returns specific object type element.
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    public static ElementType GetObjectType(this Element element)
    {
      // Elements without a type return null instead of failing.
      if (element.GetTypeId() != ElementId.InvalidElementId)
      {
        return element.Document.GetById(element.GetTypeId()) as ElementType;
      }

      return null;
    }

    /// <summary>
    /// Returns element by its id.
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="elementId"></param>
    /// <returns></returns>
    public static Element GetById(this Document doc, ElementId elementId)
    {
      return doc.GetElement(elementId);
    }

    /// <summary>
    /// Returns elements by their ids.
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="elementIds"></param>
    /// <returns></returns>
    public static List<Element> GetById(this Document doc, ElementId[] elementIds)
    {
      var elements = new List<Element>();
      foreach (var id in elementIds)
      {
        // Ids that resolve to no element add null entries, so the list length always equals the id
        // count.
        elements.Add(doc.GetById(id));
      }
      return elements;
    }

    /// <summary>
    /// Returns a list of material elements in the current project.
    /// </summary>
    /// <param name="doc"></param>
    /// <returns></returns>
    public static List<Element> GetMaterials(this Document doc)
    {
      return SelectionUtils.GetFromModel(doc, BuiltInCategory.OST_Materials);
    }

    #region View
    public static List<Element> Elements(this View v, bool includeHidden)
    {
      try
      {
        var fec = new FilteredElementCollector(v.Document, v.Id);
        // Combining both type filters passes every element; the collector needs at least one
        // filter before iterating.
        fec.WherePasses(
          new LogicalOrFilter(
            new ElementIsElementTypeFilter(false),
            new ElementIsElementTypeFilter(true)
            )
          );

        var fi = fec.GetElementIterator();
        var es = new List<Element>();
        while (fi.MoveNext())
        {
          var cur = fi.Current;

          if (cur.IsCategory(BuiltInCategory.OST_DecalType))
            continue;

          // Extent elements are skipped by name.
          if (cur.Name == "ExtentElem")
            continue;

          if (!includeHidden && cur.IsHidden(v))
          {
            continue;
          }

          es.Add(cur);
        }
        return es;
      }
      catch (Exception)
      {
        return new List<Element>();
      }
    }

    public static bool IsDefault3D(this View view)
    {
      var name = view.Name;
      // Any name containing a brace counts, which covers the "{3D}" default view name.
      return name.IsEqualTo("{3D}") || name.Contains("{") || name.Contains("}");
    }

    public static bool IsCategory(this Element el, BuiltInCategory cat)
    {
      if (el.Category == null)
        return false;

      return el.Category.Id.IntegerValue == (int)cat;
    }

    #endregion
  }
}
