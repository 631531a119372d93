/*
 * Defines the XML shape of a property cloud and a static set of Revit helper extensions. The cloud
 * is a root "Bopc" element with edition, name, timestamp and variable attributes, plus a
 * "Properties" array of string-valued entries. DeserializeFromXmlString turns XML text into that
 * root object. Clone copies it into a new list that holds the same entry objects. The extension
 * class covers parameter lookup and creation, gathering selected elements and family symbols,
 * culture-aware number parsing, enum parsing with fallback defaults, angle and metre–foot
 * conversion, and tolerant double comparison driven by the shared Eps value.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;

using TaltaTor.Library.Extensions;
using TaltaTor.Library;
using Newtonsoft.Json;

namespace TaltaTor.BrowseContent
{
	#region BOPC

	/// <summary>
	/// Every attribute, including type, visibility and value, is held as a plain string, so no
	/// conversion to typed values happens at this level.
	/// </summary>
	public class BOPCProperty
	{
		[XmlAttribute]
		public string VariableName { get; set; }

		[XmlAttribute]
		public Guid VariableGuid { get; set; }

		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
		public string Type { get; set; } //Double, String, Int, Boolean, YesNo, Length, Area, 

		[XmlAttribute]
		public string Visible { get; set; } // true, false

		[XmlAttribute]
		public string Editable { get; set; } // true, false

		[XmlAttribute]
		public string Value { get; set; }//variant

		[XmlAttribute]
		public string IsRevitParameterInstance { get; set; } //Instance parameter true/false
	}

	[XmlRoot("Bopc")]
	public class ACBOPCProperties : ICloneable
	{

		public ACBOPCProperties()
		{
		}

		[XmlAttribute]
		public string EditionNumber { get; set; }

		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
		public string LastModified { get; set; }

		[XmlAttribute]
		public string VariableName { get; set; }

		[XmlAttribute]
		public Guid VariableGuid { get; set; }

		[XmlArray("Properties")]
		public List<BOPCProperty> BOPCPropertyList { get; set; }

		/// <summary>
		/// When the deserialized object is not an ACBOPCProperties, a fresh instance whose
		/// BOPCPropertyList is null is returned. Malformed XML makes Deserialize throw, and nothing
		/// here catches it.
		/// </summary>
		public static ACBOPCProperties DeserializeFromXmlString(string p_xmlString)
		{
			var acProducts = new ACBOPCProperties();
			using (var stringReader = new StringReader(p_xmlString))
			{
				var serializer = new XmlSerializer(typeof(ACBOPCProperties));
				object obj = serializer.Deserialize(stringReader);
				if (obj is ACBOPCProperties)
				{
					acProducts = (ACBOPCProperties)obj;
				}
			}
			return acProducts;
		}

		#region ICloneable Members
		// This Clone implementation assumes that
		// the caller is outside of the class
		public object Clone()
		{
			// Set the values of the properties
			var copy = new ACBOPCProperties
			{
				EditionNumber = EditionNumber,
				Name = Name,
				LastModified = LastModified,
				VariableName = VariableName,
				VariableGuid = VariableGuid,
				BOPCPropertyList = new List<BOPCProperty>()
			};
			// A null source list still yields an empty list in the copy. The entries themselves
			// are shared references, so changing an entry through the copy changes the original
			// too.
			if (BOPCPropertyList != null)
			{
				copy.BOPCPropertyList.AddRange(BOPCPropertyList);
			}
			// Return the copy
			return copy;
		}

		#endregion

	}

	public static class ACExtension
	{
		/// <summary>
		/// Multiplying by this factor turns metres into feet; dividing turns feet back into metres.
		/// </summary>
		private const double METER_TO_FEET = 3.2808399;
		/// <summary>
		/// Relative tolerance for EQ; GT_EQ and LT_EQ also use its decimal exponent, 14, as the
		/// number of digits to round to.
		/// </summary>
		private static double _eps = 1.0E-14;

		private static double Eps
		{
			get
			{
				return _eps;
			}
			set
			{
				_eps = value;
			}
		}

		/// <summary>
		/// Takes the first of any parameters with that name, or null when there are none.
		/// </summary>
		public static Parameter ACGetParameter(this Element p_famInst, string p_name)
		{
			return p_famInst.GetParameters(p_name).FirstOrDefault();
		}


		/// <summary>
		/// A matching entry in the parameter model, found by case-insensitive name, replaces the
		/// requested type with its own RevitType. This only happens when the request is not Text
		/// and RevitType is non-empty, so Text requests always keep Text. An empty guid leaves the
		/// options without an assigned GUID.
		/// </summary>
		public static Definition ACCreate(this Definitions p_definitions, string p_name, ParameterType p_type, bool p_visible, BrowseContent.Models.ParametersModel p_paramModel, Guid guid)
		{
			var p_taltaTorParameter = p_paramModel.TaltaTorParameters.Where(p => p.Name.IsEqualTo(p_name)).FirstOrDefault();

			if (p_taltaTorParameter != null && p_type != ParameterType.Text && string.IsNullOrEmpty(p_taltaTorParameter.RevitType) == false)
			{
				p_type = p_taltaTorParameter.GetParameterType();
			}


			var p_par = new ExternalDefinitionCreationOptions(p_name, p_type);

			p_par.Visible = p_visible;

			if (guid != Guid.Empty)
			{
				p_par.GUID = guid;
			}
			return p_definitions.Create(p_par);
		}

		/// <summary>
		/// Casts each symbol id's element to FamilySymbol and keeps the order the family returns
		/// the ids in.
		/// </summary>
		public static IList<FamilySymbol> ACGetSymbols(this Family p_family, Document p_doc)
		{
			var p_symbols = new List<FamilySymbol>();
			foreach (var p_symId in p_family.GetFamilySymbolIds())
			{
				var p_symbol = (FamilySymbol)p_doc.GetElement(p_symId);
				p_symbols.Add(p_symbol);
			}
			return p_symbols;
		}

		/// <summary>
		/// Resolves each selected id against the active document, in the order the selection
		/// returns them.
		/// </summary>
		public static IList<Element> ACGetSelectionElements(this UIDocument p_activeDoc)
		{
			var p_selections = new List<Element>();
			foreach (var p_id in p_activeDoc.Selection.GetElementIds())
			{
				var p_element = p_activeDoc.Document.GetElement(p_id);
				p_selections.Add(p_element);
			}

			return p_selections;
		}

		/// <summary>
		/// Case-insensitive comparison under the current culture; two nulls compare as equal.
		/// </summary>
		public static bool IsEqualTo(this string value, string compareTo)
		{
			return String.Compare(value, compareTo, true) == 0;
		}

		/// <summary>
		/// When both separators occur, the one appearing last is taken as the decimal mark and the
		/// other is stripped. Then whichever remains becomes the culture's separator. Example with
		/// "." as the culture separator: "1.000,5" has its last comma after its last dot, so the
		/// dots are removed, giving "1000,5", then "1000.5". A lone separator is always read as
		/// decimal, so "1,000" becomes "1.000".
		/// </summary>
		public static string GetRegionalNumber(this string value)
		{
			var p_decSep = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

			var p_ret = value;
			if (p_ret.Contains(".") && p_ret.Contains(","))
			{
				//if dot comes first as decimal seperator and coma later as numeric seperator like(1.000,0001)
				if (p_ret.LastIndexOf(".") > p_ret.LastIndexOf(","))
				{
					p_ret = p_ret.Replace(",", string.Empty);
				}
				else // if coma comes first as decimal seperator and dot as numeric seperator like  (1,000.0001)
				{
					p_ret = p_ret.Replace(".", string.Empty);
				}
			}

			p_ret = p_ret.Replace(",", p_decSep);
			p_ret = p_ret.Replace(".", p_decSep);
			return p_ret;
		}

		/// <summary>
		/// Returns 0 whenever parsing fails, because TryParse leaves the out value at 0.
		/// </summary>
		public static double ToDouble(this string value)
		{
			double p_ret = 0;
			double.TryParse(GetRegionalNumber(value), out p_ret);
			return p_ret;
		}


		public static Parameter GetParameterByName(this Element element, string parameterName)
		{
			return element.LookupParameter(parameterName);
		}
		/// <summary>
		/// The lookup gives null when the element has no parameter with that name; the value is
		/// then handed to the SetParameter extension.
		/// </summary>
		public static bool SetParameterByName(this Element element, string parameterName, string value)
		{
			var p_par = element.GetParameterByName(parameterName);
			return p_par.SetParameter(value);
		}
		/// <summary>
		/// Collects every non-null Parameter of the element's parameter set; no visibility test is
		/// applied.
		/// </summary>
		public static IList<Parameter> GetVisibleParameters(this Element element)
		{
			List<Parameter> parameterList = new List<Parameter>();

			ParameterSetIterator parameterSetIterator = element.Parameters.ForwardIterator();
			while (parameterSetIterator.MoveNext())
			{
				Parameter instProperty = parameterSetIterator.Current as Parameter;
				if (null != instProperty)
				{
					parameterList.Add(instProperty);
				}
			}
			return parameterList;
		}

		/// <summary>
		/// The category id's text is its integer value, which Enum.Parse accepts as a numeric
		/// string. Any failure, such as a null category, leaves INVALID.
		/// </summary>
		public static BuiltInCategory ToBuiltinCategory(this Category cat)
		{
			var p_ret = BuiltInCategory.INVALID;
			try
			{
				p_ret = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), cat.Id.ToString());
			}
			catch { }
			return p_ret;
		}

		/// <summary>
		/// Case-sensitive parse; unknown names fall back to INVALID.
		/// </summary>
		public static BuiltInParameterGroup ToBuiltinParameterGroup(this string name)
		{
			var p_ret = BuiltInParameterGroup.INVALID;
			try
			{
				p_ret = (BuiltInParameterGroup)Enum.Parse(typeof(BuiltInParameterGroup), name);
			}
			catch { }
			return p_ret;
		}

		/// <summary>
		/// Case-sensitive parse; unknown names fall back to Text.
		/// </summary>
		public static ParameterType ToParameterType(this string name)
		{
			var p_ret = ParameterType.Text;
			try
			{
				p_ret = (ParameterType)Enum.Parse(typeof(ParameterType), name);
			}
			catch { }
			return p_ret;
		}

		public static UIApplication GetUiApplication(this Document doc)
		{
			return new UIApplication(doc.Application);
		}

		public static Element GetById(this Document doc, ElementId elementId)
		{
			return doc.GetElement(elementId);
		}

		/// <summary>
		/// Null when the element has no type id, or when the element found is not an ElementType.
		/// </summary>
		public static ElementType GetElementType(this Element element)
		{
			if (ElementId.InvalidElementId != element.GetTypeId())
			{
				return element.Document.GetById(element.GetTypeId()) as ElementType;
			}
			return null;
		}



		/// <summary>
		/// The factor is 180/π.
		/// </summary>
		public static double R2D(this double ang)
		{
			return 57.29577951308232 * ang;
		}
		public static double D2R(this double ang)
		{
			return Math.PI * ang / 180.0;
		}

		public static bool EQ(this double d1, double d2)
		{
			return EQ(d1, d2, Eps);
		}
		/// <summary>
		/// Relative comparison, except that a zero operand switches to an absolute test. Example
		/// with eps 1e-14: EQ(1e-15, 0) gives |1e-15| &lt;= 1e-14, so true. EQ(100,
		/// 100.0000000000001) gives 1e-13/100 = 1e-15, also true.
		/// </summary>
		public static bool EQ(this double d1, double d2, double eps)
		{
			if (d1 == 0.0)
				return Math.Abs(d2) <= eps;
			if (d2 == 0.0)
				return Math.Abs(d1) <= eps;
			return Math.Abs(d1 - d2) / Math.Max(Math.Abs(d1), Math.Abs(d2)) <= eps;
		}
		public static bool GT_EQ(this double d1, double d2)
		{
			// Eps 1e-14 formats as "1.000000e-014", so the exponent is 14. Both values are rounded
			// to 14 decimals before CMP applies the tolerant equality.
			var p_exp = Eps.GetExponent();
			return CMP(Math.Round(d1, p_exp), Math.Round(d2, p_exp)) >= 0;
		}

		/// <summary>
		/// Reads the absolute exponent from scientific notation, falling back to 1 when the text
		/// cannot be split or parsed.
		/// </summary>
		private static int GetExponent(this double d)
		{
			var p_strs = d.ToString("e").Split('e');

			int p_ret = 0;
			if (p_strs != null && p_strs.Length > 1)
			{
				try
				{
					p_ret = Math.Abs(int.Parse(p_strs[1]));
				}
				catch
				{ p_ret = 1; }
			}
			else
			{
				return 1;
			}
			return p_ret;
		}

		/// <summary>
		/// Returns 0 for values equal within Eps; otherwise returns the sign of d1 - d2.
		/// </summary>
		public static int CMP(double d1, double d2)
		{
			if (d1.EQ(d2))
				return 0;
			return d1 > d2 ? 1 : -1;
		}
		public static bool LT_EQ(this double d1, double d2)
		{
			var p_exp = Eps.GetExponent();
			return CMP(Math.Round(d1, p_exp), Math.Round(d2, p_exp)) <= 0;
		}
		/// <summary>
		/// Strict comparisons with no tolerance, unlike GT_EQ and LT_EQ.
		/// </summary>
		public static bool GT(this double d1, double d2)
		{
			return d1 > d2;
		}
		public static bool LT(this double d1, double d2)
		{
			return d1 < d2;
		}

		public static double M2F(this double value)
		{
			return value * METER_TO_FEET;
		}

		public static double F2M(this double value)
		{
			return value / METER_TO_FEET;
		}
	}

	#endregion
}
