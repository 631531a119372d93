/*
 * Static helpers for a Revit add-in that manage shared parameter definitions, decide whether
 * family parameter values need writing and write them, and read product GUIDs, URLs and edition
 * numbers from element parameters. A shared parameter definition is made in two steps:
 * SetSharedParametersFileAndCreateGroupIfDoesNotExist returns the group, and that group is passed
 * to CreateSharedParametersDefinitionIfDoesNotExist. GetParameterType turns an ACParameter's type
 * strings into a Revit ParameterType, and the compare, write and definition methods all branch on
 * that result. Product GUID lookups first read the "Product Guid" parameter, then fall back to the
 * product URL, which is resolved through a cached web API POST. Two static fields hold shared
 * state: the URL-to-GUID cache and the portal2 flag that changes how URLs are stripped.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TaltaTor.Service.AppApi.Dto;
using TaltaTor.BrowseContent.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;

namespace TaltaTor.BrowseContent
{
	/// <summary>
	/// Stateless apart from the static fields portal2 and m_prodUrl2GuidDict, which every caller
	/// shares.
	/// </summary>
	public class ACHelper
	{
		public static string GetDllPath()
		{
			// Gives the folder holding the executing assembly's file, not the file path itself.
			return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		}

		public static string GetDllVersion()
		{
			// Reads the Win32 file version resource of the assembly file, which need not match the
			// assembly version.
			return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
		}
		internal static int GetBuildVersion()
		{
			return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileBuildPart;
		}
		public static string GetPluginPath()
		{
			// Goes one folder above the DLL folder, e.g. a DLL in ...\Plugin\bin gives ...\Plugin.
			return Path.GetDirectoryName(ACHelper.GetDllPath());
		}

		/// <summary>
		/// Name of the group in the shared parameter file under which every definition from this
		/// class is created.
		/// </summary>
		const string _kSharedParametersGroupName = Constants.TALTATOR_SP_GROUP_NAME;

        /// <summary>
        /// When true, GetProductUrl cuts each accepted URL at its first "//" before the usual
        /// scheme stripping; being static, it affects every caller.
        /// </summary>
        public static bool portal2 = false;

		/// <summary>
		/// Cache from product URL to product GUID string; ProductUrl2Guid adds to it one entry at a
		/// time, and BuildProductUrl2GuidDictionary rebuilds it.
		/// </summary>
		private static IDictionary<string, string> m_prodUrl2GuidDict = new Dictionary<string, string>();

		public static bool IsValidParameters(string p_parameterName)
		{
			// Case is ignored for the three reserved names, so "Width" is rejected while "Widths"
			// passes.
			if (p_parameterName == null || p_parameterName == "" || p_parameterName.ToUpper() == "WIDTH" || p_parameterName.ToUpper() == "HEIGHT" || p_parameterName.ToUpper() == "DEPTH") { return false; }
			return true;
		}

		public static void DeleteSharedParameterFile()
		{
			// Removing the file means the next SetSharedParametersFileAndCreateGroupIfDoesNotExist
			// call starts from an empty file.
			string path = TaltaTor.Config.Instance.SharedParameterFileName;

			if (System.IO.File.Exists(path))
			{
				System.IO.File.Delete(path);
			}
		}

		public static DefinitionGroup SetSharedParametersFileAndCreateGroupIfDoesNotExist(Autodesk.Revit.DB.Document p_familyDocument)
		{
			string path = TaltaTor.Config.Instance.SharedParameterFileName;

			// An empty file is created first because the application can only open a shared
			// parameter file that exists.
			if (!System.IO.File.Exists(path))
			{
				// File.Create returns an open stream; closing it at once frees the file for Revit
				// to open.
				System.IO.File.Create(path).Close();
			}

			// Setting SharedParametersFilename on the Application changes the shared parameter
			// file for the whole Revit session, not only for this family document.
			p_familyDocument.Application.SharedParametersFilename = path;
			DefinitionFile file = p_familyDocument.Application.OpenSharedParameterFile();
			DefinitionGroup group = file.Groups.get_Item(_kSharedParametersGroupName);

			// The group is created on first use; the second null check turns a failed create into
			// an exception.
			if (group == null)
			{
				group = file.Groups.Create(_kSharedParametersGroupName);
			}

			if (group == null)
			{
				throw new Exception("Error while getting shared parameters group 'TaltaTorAWS'");
			}

			return group;
		}

		public static Definition CreateSharedParametersDefinitionIfDoesNotExist(string file, ACParameter p_parameter, DefinitionGroup p_definitionGroup, ParametersModel p_paramModel)
		{
			// The definition is looked up by RevitName; if it is missing or its type or group
			// differs from what GetParameterType and GetParameterGroup give, ACCreate makes it
			// again.
			Definition param = p_definitionGroup.Definitions.get_Item(p_parameter.RevitName);
            if (param == null || param.ParameterType != ACHelper.GetParameterType(p_parameter) || param.ParameterGroup != ACHelper.GetParameterGroup(p_parameter))
            {
                param = p_definitionGroup.Definitions.ACCreate(p_parameter.RevitName, ACHelper.GetParameterType(p_parameter), true, p_paramModel, p_parameter.GetGuid());
			}

			if (param != null)
			{
				var ed = param as Autodesk.Revit.DB.ExternalDefinition;
				// A definition whose GUID differs from the one p_parameter gives is deleted from the file
				// and recreated, so the same name always maps to that GUID.
				if (ed != null && p_parameter.GetGuid() != Guid.Empty && ed.GUID != p_parameter.GetGuid())
				{
					// The old entry is deleted by its GUID from the file at the given path before
					// ACCreate is called with the GUID that p_parameter gives.
					TaltaTor.Library.ParameterUtils.DeleteSharedParameter(file, ed.GUID.ToString());
					param = p_definitionGroup.Definitions.ACCreate(p_parameter.RevitName, ACHelper.GetParameterType(p_parameter), true, p_paramModel, p_parameter.GetGuid());
				}
			}

			// Reached only when every creation attempt returned null.
			if (param == null)
			{
				throw new Exception("Error while creating shared parameter '" + p_parameter.RevitName + "'");
			}

			return param;
		}

		public static BuiltInParameterGroup GetParameterGroup(ACParameter p_parameter)
		{
			// Fixed fallback value, kept whenever RevitGroup cannot be parsed.
			BuiltInParameterGroup group = (BuiltInParameterGroup)(-5000175);
			try
			{
				// Enum.Parse is case-sensitive here, so a name in the wrong case throws and leaves
				// the fallback; a null RevitGroup also lands in the catch.
				group = (BuiltInParameterGroup)Enum.Parse(typeof(BuiltInParameterGroup), p_parameter.RevitGroup);
			}
			catch (Exception)
			{
			}

			return group;
		}

        public static ParameterType GetParameterType(ACParameter p_parameter)
        {
            // Text is also the result for an unknown or empty VariableType without a Url modifier,
            // and for any exception.
            ParameterType type = ParameterType.Text;
            try
            {
                // Matching ignores case: "String" or "Text" give Text, or URL when Modifier is
                // "Url"; "Integer" gives Integer; "Decimal" and "Real" give Number; "Length" gives
                // Length; "Boolean" gives YesNo.
                if((!String.IsNullOrEmpty(p_parameter.VariableType) && p_parameter.VariableType.Equals("String", StringComparison.InvariantCultureIgnoreCase))
                    || (!String.IsNullOrEmpty(p_parameter.VariableType) && p_parameter.VariableType.Equals("Text", StringComparison.InvariantCultureIgnoreCase))
                    )
                {
                    if (!String.IsNullOrEmpty(p_parameter.Modifier) && p_parameter.Modifier.Equals("Url", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return ParameterType.URL;
                    }
                    return ParameterType.Text;
                }
                else if (!String.IsNullOrEmpty(p_parameter.VariableType) && p_parameter.VariableType.Equals("Integer", StringComparison.InvariantCultureIgnoreCase))
                {
                    return ParameterType.Integer;
                }
                else if (!String.IsNullOrEmpty(p_parameter.VariableType) && p_parameter.VariableType.Equals("Decimal", StringComparison.InvariantCultureIgnoreCase))
                {
                    return ParameterType.Number;
                }
                else if (!String.IsNullOrEmpty(p_parameter.VariableType) && p_parameter.VariableType.Equals("Real", StringComparison.InvariantCultureIgnoreCase))
                {
                    return ParameterType.Number;
                }
                else if (!String.IsNullOrEmpty(p_parameter.VariableType) && p_parameter.VariableType.Equals("Length", StringComparison.InvariantCultureIgnoreCase))
                {
                    return ParameterType.Length;
                }
                else if (!String.IsNullOrEmpty(p_parameter.VariableType) && p_parameter.VariableType.Equals("Boolean", StringComparison.InvariantCultureIgnoreCase))
                {
                    return ParameterType.YesNo;
                }
                else if (!String.IsNullOrEmpty(p_parameter.VariableType) && p_parameter.VariableType.Equals("Date", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Dates are stored as plain text parameters.
                    return ParameterType.Text;
				}
				else if (!String.IsNullOrEmpty(p_parameter.Modifier) && p_parameter.Modifier.Equals("Url", StringComparison.InvariantCultureIgnoreCase))
				{
					return ParameterType.URL;
				}

			}
			catch (Exception)
            {
            }

            return type;
        }

		/// <summary>
		/// Returns true as soon as any symbol of the family lacks the parameter or holds a value
		/// different from BIMParameterValue; it returns false for null inputs, a family with no
		/// symbols, or values that all match.
		/// </summary>
		public static bool IsNeededToSetParameterValue(Document p_doc, Family p_family, ACParameter p_parameter)
		{
			if (p_family == null || p_parameter == null || p_parameter.BIMParameterValue == null) { return false; }

			bool needToSet = false;
			foreach (FamilySymbol symbol in p_family.ACGetSymbols(p_doc))
			{
				Parameter param = null;

				string paramName = p_parameter.RevitName;
				// Names are compared without spaces and ignoring case, so "Product Code" matches a
				// definition named "productcode".
				paramName = paramName.Replace(" ", string.Empty);

				foreach (Parameter p in symbol.Parameters)
				{
					string definitionName = p.Definition.Name;
					definitionName = definitionName.Replace(" ", string.Empty);

					if (paramName.Equals(definitionName, StringComparison.OrdinalIgnoreCase))
					{
						param = p;
						break;
					}
				}
				// A symbol missing the parameter always means a write is needed, whatever the
				// other symbols hold.
				if (param == null)
				{
					needToSet = true;
					break;
				}
				if (p_parameter.BIMParameterValue == null) { break; }
				switch (GetParameterType(p_parameter))
				{
					case ParameterType.URL:
						string existingValue = param.AsString() ?? string.Empty;
						if (existingValue.StartsWith("http"))
						{
							var schIndex = existingValue.IndexOf("//");
							if (schIndex >= 0 && schIndex + 2 < existingValue.Length)
							{
								existingValue = existingValue.Substring(schIndex + 2);
							}
						}
						string newValue = p_parameter.BIMParameterValue;
						if (newValue.StartsWith("http"))
						{
							var schIndex = newValue.IndexOf("//");
							if (schIndex >= 0 && schIndex + 2 < newValue.Length)
							{
								newValue = newValue.Substring(schIndex + 2);
							}
						}
						needToSet = !existingValue.Equals(newValue);
						break;
					case ParameterType.Text:
						// An ordinal, case-sensitive comparison, with a null stored string taken
						// as empty.
						needToSet = (param.AsString() ?? string.Empty).Equals(p_parameter.BIMParameterValue) == false;
						break;
					case ParameterType.Length:
						needToSet = param.AsDouble().EQ(p_parameter.BIMParameterValue.ToDouble()) == false;
						break;
					case ParameterType.Number:
						needToSet = param.AsDouble().EQ(p_parameter.BIMParameterValue.ToDouble()) == false;
						break;
					case ParameterType.Integer:
						// Convert.ToInt64 throws on text such as "1.5", and nothing in this method
						// catches it.
						needToSet = (param.AsInteger() == Convert.ToInt64(p_parameter.BIMParameterValue)) == false;
						break;
					case ParameterType.YesNo:
						// Convert.ToBoolean accepts only "True" or "False" in any case; "1" throws
						// a FormatException.
						needToSet = param.AsInteger() != (Convert.ToBoolean(p_parameter.BIMParameterValue) ? 1 : 0);
						break;
					default:
						break;
				}
				if (needToSet)
				{
					break;
				}
			}
			return needToSet;
		}

		public static void SetParameterValue(FamilyManager p_familyManager, FamilyParameter p_familyParameter, ACParameter p_parameter, ParametersModel paramModel)
		{
			// The value comes first from paramModel.GetValue, then from BIMParameterValue, then
			// falls back to an empty string.
			if (p_familyManager == null || p_familyParameter == null || p_parameter == null) { return; }
			string paramValue = null;

			if (paramModel != null)
            {
				paramValue = paramModel.GetValue(p_parameter);
			}

			if(paramValue == null)
            {
				paramValue = p_parameter.BIMParameterValue;
			}
			if(paramValue == null)
			{
				paramValue = string.Empty;
			}

			// Parameters that take formulas, except Yes/No ones, get the value through SetFormula,
			// and the method returns without the per-type loop below.
			if (p_familyParameter.CanAssignFormula && GetParameterType(p_parameter) != ParameterType.YesNo)
            {
                try
                {
                    switch (p_familyParameter.StorageType)
                    {
                        case StorageType.None:
                        case StorageType.String:
                            // String values are wrapped in double quotes to form a text literal,
                            // e.g. Oak becomes "Oak"; the formula is then cleared with null.
                            p_familyManager.SetFormula(p_familyParameter, string.Format("\"{0}\"", paramValue));
                            p_familyManager.SetFormula(p_familyParameter, null);
                            return;
                        case StorageType.Integer:
                        case StorageType.Double:
                            // Integer and Double values are passed unquoted as the formula text,
                            // e.g. "12.5", and then cleared the same way.
                            p_familyManager.SetFormula(p_familyParameter, paramValue);
                            p_familyManager.SetFormula(p_familyParameter, null);
                            return;
                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            // Every family type is made current in turn so the value is set for each; afterwards
            // the last type visited stays current.
            foreach (FamilyType type in p_familyManager.Types)
			{
				if (p_familyManager.CurrentType.Name.Equals(type.Name) == false)
				{
					p_familyManager.CurrentType = type;
				}
				switch (GetParameterType(p_parameter))
				{
					case ParameterType.Text:
						p_familyManager.Set(p_familyParameter, paramValue);
						break;
					case ParameterType.URL:
						// A non-empty value not starting with "http" gets Defined.protocol in
						// front; the reassigned value carries over to the later types.
						if (!paramValue.StartsWith("http") && !String.IsNullOrEmpty(paramValue)) { paramValue = Defined.protocol + paramValue; }
						p_familyManager.Set(p_familyParameter, paramValue);
						break;
					case ParameterType.Length:
						p_familyManager.Set(p_familyParameter, paramValue.ToDouble());
						break;
					case ParameterType.Number:
						p_familyManager.Set(p_familyParameter, paramValue.ToDouble());
						break;
					case ParameterType.Integer:
						// Parsed with the invariant culture; a non-integer such as "1.5" throws.
						p_familyManager.Set(p_familyParameter, Convert.ToInt32(paramValue, System.Globalization.CultureInfo.InvariantCulture));
						break;
					case ParameterType.YesNo:
						// Yes/No parameters store 1 for true and 0 for false.
						p_familyManager.Set(p_familyParameter, Convert.ToBoolean(paramValue) ? 1 : 0);
						break;
					default:
						p_familyManager.Set(p_familyParameter, paramValue);
						break;
				}
			}
		}

		public static string GetSelectedProductGuid(UIDocument p_activeDoc)
		{
			// The first selected element whose type is a FamilySymbol, or failing that has any
			// ElementType, decides the result; null means nothing in the selection has a type.
			FamilySymbol famSym = null;
			ElementType elemType = null;
			IList<Element> selectionElementIDs = p_activeDoc.ACGetSelectionElements();
			foreach (Element selectionElement in selectionElementIDs)
			{
				ElementId id = selectionElement.GetTypeId();
				famSym = p_activeDoc.Document.GetElement(id) as FamilySymbol;
				if (famSym != null) { break; }
				elemType = selectionElement.GetElementType();
				if (elemType != null)
				{
					break;
				}
			}

			if (famSym == null && elemType == null) { return null;}
			if(famSym != null)
            {
				// For a FamilySymbol, the private overload is used; both overloads fall back to
				// URL resolution, which can send a web request.
				return GetProductGuid(famSym);
			}

			return GetProductGuid(elemType);
		}

		/// <summary>
		/// Returns the first non-empty product URL in the selection, with Defined.protocol added
		/// back because GetProductUrl strips the scheme; null if none is found.
		/// </summary>
		public static string GetSelectedProductUrl(UIDocument p_activeDoc)
		{
			FamilySymbol famSym = null;
			IList<Element> selectionElementIDs = p_activeDoc.ACGetSelectionElements();
			foreach (Element selectionElement in selectionElementIDs)
			{
				ElementId id = selectionElement.GetTypeId();
				famSym = p_activeDoc.Document.GetElement(id) as FamilySymbol;
				if (famSym != null)
				{
					string prodUrl = GetProductUrl(famSym);
					if (!String.IsNullOrEmpty(prodUrl))
					{
						return Defined.protocol + prodUrl;
					}
				}
				ElementType elemType = selectionElement.GetElementType();
				if(elemType != null)
				{
					string prodUrl = GetProductUrl(elemType);
					if (!String.IsNullOrEmpty(prodUrl))
					{
						return Defined.protocol + prodUrl;
					}
				}
			}
			return null;
		}

		public static FamilySymbol GetFirstFamilySymbol(Document p_doc, Family p_family)
		{
			// Returns the first symbol the ACGetSymbols extension yields, or null for a family
			// without symbols.
			foreach (FamilySymbol famSym in p_family.ACGetSymbols(p_doc))
			{
				return famSym;
			}
			return null;
		}

		public static IList<Element> GetFamilies(Document p_doc)
		{
			// Collects every Family element in the document.
			FilteredElementCollector fec = new FilteredElementCollector(p_doc);
			fec.OfClass(typeof(Family));
			return fec.ToElements();
		}

		public static FamilyInstance GetFirstSelectedFamilyInstance(UIDocument p_activeUIDoc)
		{
			// Returns the first selected FamilyInstance in selection order, or null.
			FamilyInstance fam = null;
			IList<Element> selectionElementIDs = p_activeUIDoc.ACGetSelectionElements();
			foreach (Element selectionElement in selectionElementIDs)
			{
				fam = selectionElement as FamilyInstance;
				if (fam != null) { break; }
			}
			return fam;
		}

		public static ElementType GetFirstSelectedFamilyType(UIDocument p_activeUIDoc)
		{
			// Returns the type of the first selected element that has one, or null.
			ElementType famType = null;
			IList<Element> selectionElementIDs = p_activeUIDoc.ACGetSelectionElements();
			foreach (Element selectionElement in selectionElementIDs)
			{
				famType = selectionElement.GetElementType();
				if (famType != null) { break; }
			}
			return famType;
		}

		public static string GetEditionNumberAsString(Element p_famSym)
		{
			string strEditionNr = string.Empty;
			// When the parameter does not hold a string, AsString returns null and the integer
			// value is used as text; a missing parameter gives an empty string.
			Parameter pEdNr = p_famSym.ACGetParameter("Edition number");
			if (pEdNr != null)
			{
				strEditionNr = pEdNr.AsString();
				if (strEditionNr == null)
				{
					strEditionNr = pEdNr.AsInteger().ToString();
				}
			}
			return strEditionNr;
		}

		public static int GetBOEditionNumber(Element p_famSym)
		{
			// Gives -1 when the edition is empty or not a whole number: "12" gives 12, while "" or
			// "1.2" make int.Parse throw, and the catch keeps -1.
			int nEdNr = -1;
			string strEdNr = GetEditionNumberAsString(p_famSym);
			if (strEdNr == null)
			{
				return nEdNr;
			}
			try
			{
				nEdNr = int.Parse(strEdNr);
			}
			catch
			{
			}
			return nEdNr;
		}

		public static string GetCloudEditionNumberAsString(Element p_famSym, string p_cloudName)
		{
			string strEditionNr = string.Empty;
			// Same reading as GetEditionNumberAsString, but the parameter name depends on the
			// cloud name given.
			Parameter pEdNr = p_famSym.ACGetParameter(GetCloudEditionNumberName(p_cloudName));
			if (pEdNr != null)
			{
				strEditionNr = pEdNr.AsString();
				if (strEditionNr == null)
				{
					strEditionNr = pEdNr.AsInteger().ToString();
				}
			}
			return strEditionNr;
		}

		public static int GetCloudEditionNumber(Element p_famSym, string p_cloudName)
		{
			// Same -1 fallback as GetBOEditionNumber for empty or non-numeric values.
			int nEdNr = -1;
			string strEdNr = GetCloudEditionNumberAsString(p_famSym, p_cloudName);
			if (strEdNr == null)
			{
				return nEdNr;
			}
			try
			{
				nEdNr = int.Parse(strEdNr);
			}
			catch
			{
			}
			return nEdNr;
		}

		public static ICollection<FamilyInstance> GetSelectedFamilyInstances(UIDocument p_activeUIDoc)
		{
			// Non-instance elements in the selection are skipped; an empty list is returned when
			// none are instances.
			ICollection<FamilyInstance> fams = new List<FamilyInstance>();
			IList<Element> selectionElementIDs = p_activeUIDoc.ACGetSelectionElements();
			foreach (Element selectionElement in selectionElementIDs)
			{
				FamilyInstance fam = selectionElement as FamilyInstance;
				if (fam != null) { fams.Add(fam); }
			}
			return fams;
		}

		public static ICollection<FamilyInstance> GetFamilyInstances(UIDocument p_activeUIDoc, Family p_family)
		{
			// Every FamilyInstance in the document is scanned, and a match is found by an exact,
			// case-sensitive family name, not by element id.
			FilteredElementCollector fecFamInst = new FilteredElementCollector(p_activeUIDoc.Document);
			fecFamInst.OfClass(typeof(FamilyInstance));
			IList<FamilyInstance> instances = new List<FamilyInstance>();
			foreach (FamilyInstance famIns in fecFamInst.ToElements())
			{
				if (famIns.Symbol.Family.Name.Equals(p_family.Name))
				{
					instances.Add(famIns);
				}
			}
			return instances;
		}

		private static string GetProductGuidPriv(Element p_fmlySmbl)
		{
			// Returns null when the "Product Guid" parameter is missing.
			Parameter prodGuid = p_fmlySmbl.ACGetParameter("Product Guid");
			if (prodGuid == null) { return null; }
			return prodGuid.AsString();
		}

		private static string GetProductGuid(FamilySymbol p_fmlySmbl)
		{
			string prodGuid = GetProductGuidPriv(p_fmlySmbl);
			// An empty or missing GUID falls back to the product URL, resolved through
			// ProductUrl2Guid.
			if (String.IsNullOrEmpty(prodGuid))
			{
				string prodUrl = GetProductUrl(p_fmlySmbl);
				if (prodUrl != null)
				{
					prodGuid = ACHelper.ProductUrl2Guid(prodUrl);
				}
			}
			return prodGuid;
		}

		public static string GetProductGuid(Document p_doc, Family p_family)
		{
			// Returns the first non-empty GUID found across the family's symbols, or null.
			foreach (FamilySymbol famSym in p_family.ACGetSymbols(p_doc))
			{
				string prodGuid = GetProductGuid(famSym);
				if (String.IsNullOrEmpty(prodGuid) == false) { return prodGuid; }
			}
			return null;
		}

		public static string GetProductGuid(Element p_elem)
		{
			// Same fallback as the FamilySymbol overload, for any element.
			string prodGuid = GetProductGuidPriv(p_elem);
			if (String.IsNullOrEmpty(prodGuid))
			{
				string prodUrl = GetProductUrl(p_elem);
				if (prodUrl != null)
				{
					prodGuid = ACHelper.ProductUrl2Guid(prodUrl);
				}
			}
			return prodGuid;
		}

		public static string GetProductUrl(Element p_fmlySmbl)
		{
			// First try parameter set by TaltaTor revit plugin
			string prodUrl = null;
			Parameter prodUri = p_fmlySmbl.get_Parameter(BuiltInParameter.FAMILY_CONTENT_URL);
			if (prodUri != null)
			{
				prodUrl = prodUri.AsString();
				// FAMILY_CONTENT_URL counts only if it points at taltator.com; otherwise the
				// custom "Product data url" parameter is read instead.
				if (String.IsNullOrEmpty(prodUrl) || prodUrl.Contains("taltator.com") == false)
				{
					// If null, try finding it in normal parameter. This case could exist if users have used their content before.
					prodUri = p_fmlySmbl.ACGetParameter("Product data url");
				}
			}
			else
			{
				prodUri = p_fmlySmbl.ACGetParameter("Product data url");
			}

			if (prodUri == null)
			{
				return null;
			}

			// Read again from whichever parameter prodUri now refers to.
			prodUrl = prodUri.AsString();
			
			// Links that do not point at taltator.com are ignored and yield null.
			if (prodUrl != null && prodUrl.Contains("taltator.com"))
            {
				if(ACHelper.portal2)
                {
					var schemaIdx = prodUrl.IndexOf("//");
					if (schemaIdx > 0)
					{
						prodUrl = prodUrl.Substring(schemaIdx + 2);
					}
				}
			}
			else
            {
				return null;
            }

			if (String.IsNullOrEmpty(prodUrl))
			{
				return null;
			}

			string retUrl = prodUrl;
			if (prodUrl.StartsWith("http://"))
			{
				retUrl = prodUrl.Remove(0, "http://".Length);
			}
			else if (prodUrl.StartsWith("https://"))
			{
				retUrl = prodUrl.Remove(0, "https://".Length);
			}
			return retUrl;
		}

		public static string GetProductUrl(Document p_doc, Family p_family)
		{
			// Returns the first non-empty URL found across the family's symbols, or null.
			foreach (FamilySymbol famSym in p_family.ACGetSymbols(p_doc))
			{
				string prodUrl = ACHelper.GetProductUrl(famSym);
				if (String.IsNullOrEmpty(prodUrl) == false) { return prodUrl; }
			}
			return null;
		}

		public static string ProductUrl2Guid(string p_productUrl)
		{
			// Check in dictionary first
			if (m_prodUrl2GuidDict.ContainsKey(p_productUrl) == false)
			{
				// On a cache miss, one URL is sent to the web API; a failed request or an empty
				// reply returns null and nothing is cached.
				ACUrl2GuidObjects url2GuidObjs = ACHelper.ProductUrls2Guid(new List<string>() { p_productUrl });

				if (url2GuidObjs == null || url2GuidObjs.Count == 0)
				{
					return null;
				}
				else
				{
					// The entry is keyed by the ProdatUrl the server returns, which may differ
					// from the argument, so a later call with the same argument can miss the cache
					// again.
					m_prodUrl2GuidDict.Add(url2GuidObjs.First().ProdatUrl, url2GuidObjs.First().ProductGuid);
					return url2GuidObjs.First().ProductGuid;
				}
			}

			return m_prodUrl2GuidDict[p_productUrl];
		}

		public static void BuildProductUrl2GuidDictionary(IList<string> p_productUrls)
		{
			// Cleared before the request, so a failed request leaves the cache empty instead of
			// stale.
			m_prodUrl2GuidDict.Clear();
			ACUrl2GuidObjects url2GuidObjs = ACHelper.ProductUrls2Guid(p_productUrls);
			if (url2GuidObjs == null)
			{
				return;
			}
			foreach (var item in url2GuidObjs)
			{
				// If a URL appears more than once in the reply, its first GUID is kept.
				if (!m_prodUrl2GuidDict.ContainsKey(item.ProdatUrl))
				{
					m_prodUrl2GuidDict.Add(item.ProdatUrl, item.ProductGuid);
				}
			}
		}

		/// <summary>
		/// Builds one JSON request holding every URL, POSTs it with a bearer token, and maps each
		/// returned item to a URL and GUID pair; any exception shows the no-connection dialog and
		/// yields null.
		/// </summary>
		private static ACUrl2GuidObjects ProductUrls2Guid(IList<string> p_productUrls)
		{
			ACUrl2GuidObjects url2GuidObjs = null;

			ProductGuidsRequest guidsRequests = new ProductGuidsRequest();
			foreach (var item in p_productUrls)
			{
				guidsRequests.AddProduct(item);
			}

			string ProductGuidUrl = Defined.protocol + Defined.webapi + Defined.API_POST_PRODUCT_GUIDS;

			using (WebClient wc = new WebClient())
			{
				try
				{
					wc.Encoding = Encoding.UTF8;
					wc.Headers.Add(HttpRequestHeader.Authorization, Auth.GetBearer());
					wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
					Uri uri = new Uri(ProductGuidUrl);

					// UploadString is synchronous, so the calling thread waits for the whole round
					// trip.
					ProductGuidsResponse prodResponse = JsonConvert.DeserializeObject<ProductGuidsResponse>(wc.UploadString(uri, "POST", guidsRequests.GetJson()));
					url2GuidObjs = new ACUrl2GuidObjects();
					foreach (var guidItem in prodResponse.GuidItems)
					{
						url2GuidObjs.Add(new ACUrl2GuidObject() { ProdatUrl = guidItem.ProdatUrl, ProductGuid = guidItem.ProductGuid.ToString() });
					}

				}
				catch (Exception)
				{
					ErrorDialog er = new ErrorDialog();
					er.Message = Config.NO_CONNECTION;
					er.Display();
					return null;
				}
			}
			return url2GuidObjs;
		}

		public static List<T> GetByClass<T>(Document p_doc)
		{
			List<T> list = new List<T>();

			FilteredElementCollector col = new FilteredElementCollector(p_doc);
			// The class filter selects by T, and the `is T` check casts each element before adding
			// it.
			FilteredElementIterator iterator = col.OfClass(typeof(T)).GetElementIterator();
			while (iterator.MoveNext())
			{
				if (iterator.Current is T element) { list.Add(element); }
			}
			return list;
		}

		public static List<FamilySymbol> GetSymbols(Document p_doc, BuiltInCategory[] p_bics)
		{
			// One category filter per entry, joined by OR, then combined with the FamilySymbol
			// class filter, so a symbol in any listed category matches.
			IList<ElementFilter> filterList = new List<ElementFilter>(p_bics.Count());
			foreach (BuiltInCategory bic in p_bics)
			{
				filterList.Add(new ElementCategoryFilter(bic));
			}

			LogicalOrFilter categoryFilter = new LogicalOrFilter(filterList);
			FilteredElementCollector col = new FilteredElementCollector(p_doc);
			col.WherePasses(new ElementClassFilter(typeof(FamilySymbol))).WherePasses(categoryFilter);

			return col.Cast<FamilySymbol>().ToList<FamilySymbol>();
		}

		public static List<FamilySymbol> GetSymbols(Document p_doc)
		{
			FilteredElementCollector col = new FilteredElementCollector(p_doc);
			col.WherePasses(new ElementClassFilter(typeof(FamilySymbol)));

			return col.Cast<FamilySymbol>().ToList<FamilySymbol>();
		}

		public static List<ElementType> GetTypes(Document p_doc, BuiltInCategory[] p_bics)
		{
			// Same category OR-filter as GetSymbols, applied to every ElementType.
			IList<ElementFilter> filterList = new List<ElementFilter>(p_bics.Count());
			foreach (BuiltInCategory bic in p_bics)
			{
				filterList.Add(new ElementCategoryFilter(bic));
			}

			LogicalOrFilter categoryFilter = new LogicalOrFilter(filterList);
			FilteredElementCollector col = new FilteredElementCollector(p_doc);
			col.WherePasses(new ElementClassFilter(typeof(ElementType))).WherePasses(categoryFilter);

			return col.Cast<ElementType>().ToList<ElementType>();
		}

		public static List<ElementType> GetTypes(Document p_doc)
		{
			FilteredElementCollector col = new FilteredElementCollector(p_doc);
			col.WherePasses(new ElementClassFilter(typeof(ElementType)));

			return col.Cast<ElementType>().ToList<ElementType>();
		}

		public static ICollection<Element> GetInstances(Document p_document, ElementType p_elemType)
		{
			FilteredElementCollector col = new FilteredElementCollector(p_document);
			// Collects only non-type elements in the type's category, then keeps those whose type
			// id equals the given type's id.
			col.OfCategory(p_elemType.Category.ToBuiltinCategory()).WherePasses(new ElementIsElementTypeFilter(true));
			IList<Element> elems = new List<Element>();
			foreach (Element elem in col.ToElements())
			{
				if (elem.GetTypeId().IntegerValue == p_elemType.Id.IntegerValue)
				{
					elems.Add(elem);
				}
			}
			return elems;
		}

		public static bool IsSingleSelection(UIDocument p_activeDoc)
		{
			// Anything other than exactly one selected element shows a dialog, with separate
			// messages for none and for several.
			int selectionCount = p_activeDoc.ACGetSelectionElements().Count;
			if (selectionCount == 1) { return true; }
			ErrorDialog er = new ErrorDialog();
			if (selectionCount == 0)
			{
				er.Message = Config.SELECT_ONE;
			}
			else
			{
				er.Message = Config.SELECT_ONLY_ONE;
			}
			er.Display();
			return false;
		}

		public static void ShowExceptionInfo(Exception p_exception)
		{ 
			// Inner exception messages are appended in order, so outer "A" with inner "B" gives
			// "A\ninnerEx.Message:B".
			string msg = p_exception.Message;
			Exception innerEx = p_exception.InnerException;
			while (innerEx != null)
			{
				msg += "\ninnerEx.Message:" + innerEx.Message;
				innerEx = innerEx.InnerException;
			}			

			ErrorDialog er = new ErrorDialog();
			er.Message = msg;
			er.Display();
		}

		public static string GetCloudEditionNumberName(string p_cloudName)
		{
			// The cloud name becomes a prefix, e.g. "Cloud1" gives "Cloud1BOPCEditionNumber".
			return p_cloudName + "BOPCEditionNumber";
		}

		public static void ShowUpdateResult(bool p_updateBOPC, string p_error, Dictionary<string, ProductUpdateResultItem> p_ProductUpdateResultList, Dictionary<string, BopcUpdateResultItem> p_BopcUpdateResultList)
		{
			// A non-empty error is shown first, and one of the two result dialogs still follows.
			if (!string.IsNullOrEmpty(p_error))
			{
				var errorMsg = new ErrorDialog();
				errorMsg.Message = p_error;
				errorMsg.Display();
			}

			// The flag picks the dialog: product results when false, BOPC results when true; each
			// has SetUrl called before ShowDialog and DisposeBrowserControl after it.
			if (!p_updateBOPC)
			{
				ProductUpdateResult result = new ProductUpdateResult();
				result.ProductUpdateResultList = p_ProductUpdateResultList;
				result.SetUrl();
				result.ShowDialog();
				result.DisposeBrowserControl();
			}
			else
			{
				BopcUpdateResult result = new BopcUpdateResult();
				result.BopcUpdateResultList = p_BopcUpdateResultList;
				result.SetUrl();
				result.ShowDialog();
				result.DisposeBrowserControl();
			}
		}

		public static void CheckModelDir()
		{
			string saveModelTo = TaltaTor.Config.Instance.ModelFolder;
			// A failure to create the folder is not rethrown; it shows the exception chain and
			// then a message naming the folder path.
			try
			{
				if (!System.IO.Directory.Exists(saveModelTo))
				{
					System.IO.Directory.CreateDirectory(saveModelTo);
				}
			}
			catch (Exception ex)
			{
				ACHelper.ShowExceptionInfo(ex);

				ErrorDialog er = new ErrorDialog();
				er.Message = string.Format(Config.CREATE_FOLDER, saveModelTo);
				er.Display();
			}
		}
	}
}
