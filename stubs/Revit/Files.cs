// Stand-in for Autodesk Revit API (RevitAPI.dll): the document files, the data they hold, and value parsing.
//
// FAMILY FILE (.rfa), JSON, one family:
//   { "Name": "TT Chair", "Category": "OST_Furniture",
//     "Parameters": [ { "Name": "Width", "Type": "Length", "Group": "PG_GEOMETRY", "Instance": false, "Guid": null } ],
//     "Types": [ { "Name": "600x400", "Values": { "Width": 1.9685 } } ] }
//   Category: BuiltInCategory name. Type: ParameterType name (Text/URL stored as String, Integer/YesNo as Integer,
//   Number/Length as Double). Group: BuiltInParameterGroup name. Instance: instance (true) or type parameter.
//   Guid: shared parameter guid or null. Optional "Locked": true after FamilyManager.SetParameterLocked.
//   Values: strings for String, whole numbers for Integer, numbers in internal units (feet) for Double; the types also
//   hold the defaults of instance parameters. A built-in parameter is a parameter named after the BuiltInParameter
//   member (e.g. FAMILY_CONTENT_URL). As in Revit, a loaded or opened family is named after its file; SaveAs writes it.
//   A type catalogue "<family>.txt" beside the .rfa is Revit's CSV: a header ",Width##LENGTH##FEET,Code##OTHER##"
//   (name##type##unit: FEET, INCHES, MILLIMETERS, CENTIMETERS, METERS) and one row per type, type name first; a
//   catalogue type takes the values of the family file's first type for the parameters the catalogue leaves out.
//
// PROJECT FILE (.rvt or any other extension), JSON:
//   { "Families": [ { "Id": 10, "Name": "TT Chair", "Category": "OST_Furniture", "Parameters": [ ... ],
//                     "Types": [ { "Id": 11, "Name": "600x400", "Values": { ... } } ] },
//                   { "Name": "Basic Wall", "System": true, "Category": "OST_Walls", "Parameters": [ ... ],
//                     "Types": [ { "Id": 20, "Name": "Generic 200", "Values": { ... } } ] } ],
//     "Instances": [ { "Id": 12, "Type": 11, "Values": { ... } }, { "Id": 21, "Type": 20 } ],
//     "Bindings": [ { "Name": "Product Guid", "Type": "Text", "Group": "PG_DATA", "Instance": false,
//                     "Guid": "…", "Categories": [ "OST_Walls" ] } ],
//     "Selection": [ 12 ] }
//   Families hold the family file's fields plus element ids. A "System": true family (walls, floors, ...) has no Family
//   element: its types are ElementTypes and its instances plain Elements. Instances name their type by id. An element's
//   parameters are its family's type (or instance) parameters plus the bound project parameters of its category; their
//   values are all in its "Values". Any family, type or instance may carry extensible-storage entities:
//   "Entities": [ { "Schema": "<guid>", "Name": "<schema name>", "Fields": { "<field>": "<value>" } } ].
//   Ids are unique in the project; new elements get the next free one. "Selection" is the starting selection.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Autodesk.Revit.DB
{
    internal class ParamDef
    {
        public string Name { get; set; }
        public ParameterType Type { get; set; }
        public BuiltInParameterGroup Group { get; set; }
        public bool Instance { get; set; }
        public Guid? Guid { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool Locked { get; set; }
    }

    internal class BindingData : ParamDef
    {
        [JsonProperty(Order = 1)]
        public List<BuiltInCategory> Categories { get; set; } = new List<BuiltInCategory>();
    }

    internal class EntityData
    {
        public Guid Schema { get; set; }
        public string Name { get; set; }
        public Dictionary<string, object> Fields { get; set; } = new Dictionary<string, object>();
    }

    internal class ElementData
    {
        [JsonProperty(Order = -2, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Id { get; set; }
        [JsonProperty(Order = 1)]
        public List<EntityData> Entities { get; set; }
    }

    internal class TypeData : ElementData
    {
        public string Name { get; set; }
        public Dictionary<string, object> Values { get; set; } = new Dictionary<string, object>();
    }

    internal class InstanceData : ElementData
    {
        public int Type { get; set; }
        public Dictionary<string, object> Values { get; set; } = new Dictionary<string, object>();
    }

    internal class FamilyData : ElementData
    {
        public string Name { get; set; }
        public BuiltInCategory Category { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool System { get; set; }
        public List<ParamDef> Parameters { get; set; } = new List<ParamDef>();
        public List<TypeData> Types { get; set; } = new List<TypeData>();
    }

    internal class ProjectData
    {
        public List<FamilyData> Families { get; set; } = new List<FamilyData>();
        public List<InstanceData> Instances { get; set; } = new List<InstanceData>();
        public List<BindingData> Bindings { get; set; } = new List<BindingData>();
        public List<int> Selection { get; set; } = new List<int>();
    }

    internal static class Files
    {
        private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters = { new StringEnumConverter() }
        };

        internal static string ToJson(object data) => JsonConvert.SerializeObject(data, s_settings);

        internal static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, s_settings);

        internal static T Clone<T>(T data) => FromJson<T>(ToJson(data));

        internal static FamilyData ReadFamily(string path)
        {
            FamilyData family = FromJson<FamilyData>(File.ReadAllText(path));
            family.Name = Path.GetFileNameWithoutExtension(path);
            return family;
        }

        /// <summary>Reads one type from the type catalogue beside the family file; null when it is not there.</summary>
        internal static TypeData ReadCatalogueType(string familyPath, string typeName, FamilyData family)
        {
            string path = Path.ChangeExtension(familyPath, ".txt");
            if (!File.Exists(path))
            {
                return null;
            }
            string[] lines = File.ReadAllLines(path);
            List<string> header = SplitCsv(lines[0]);
            foreach (string line in lines.Skip(1))
            {
                List<string> row = SplitCsv(line);
                if (row[0] != typeName)
                {
                    continue;
                }
                TypeData type = Clone(family.Types.FirstOrDefault()) ?? new TypeData();
                type.Name = typeName;
                for (int i = 1; i < header.Count && i < row.Count; i++)
                {
                    string[] column = header[i].Split(new[] { "##" }, StringSplitOptions.None);
                    ParamDef def = family.Parameters.FirstOrDefault(p => p.Name == column[0]);
                    object value;
                    if (def != null && Units.TryParse(row[i], def.Type, column.Length > 2 ? column[2] : "feet", out value))
                    {
                        type.Values[def.Name] = value;
                    }
                }
                return type;
            }
            return null;
        }

        private static List<string> SplitCsv(string line)
        {
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            foreach (char c in line)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (c == ',' && !quoted)
                {
                    fields.Add(field.ToString().Trim());
                    field.Clear();
                }
                else
                {
                    field.Append(c);
                }
            }
            fields.Add(field.ToString().Trim());
            return fields;
        }
    }

    /// <summary>Storage of parameter types, and values read from or shown as text; project length unit: decimal feet.</summary>
    internal static class Units
    {
        internal static StorageType StorageOf(ParameterType type)
        {
            switch (type)
            {
                case ParameterType.Invalid:
                    return StorageType.None;
                case ParameterType.Text:
                case ParameterType.URL:
                    return StorageType.String;
                case ParameterType.Integer:
                case ParameterType.YesNo:
                    return StorageType.Integer;
                default:
                    return StorageType.Double;
            }
        }

        /// <summary>Converts a value given to Set to the storage of the type; false when it cannot be stored.</summary>
        internal static bool TryStore(ParameterType type, object value, out object stored)
        {
            stored = null;
            StorageType storage = StorageOf(type);
            if (storage == StorageType.String && value is string)
            {
                stored = value;
            }
            else if (storage == StorageType.Integer && value is IConvertible && !(value is string))
            {
                stored = Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            else if (storage == StorageType.Double && value is IConvertible && !(value is string))
            {
                stored = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            return stored != null;
        }

        /// <summary>Reads text as a value of the type; a length may carry its unit (600mm, 2', 1.5 m), else it is in defaultUnit.</summary>
        internal static bool TryParse(string text, ParameterType type, string defaultUnit, out object value)
        {
            value = null;
            text = (text ?? string.Empty).Trim();
            switch (StorageOf(type))
            {
                case StorageType.String:
                    value = text;
                    break;
                case StorageType.Integer:
                    int i;
                    if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
                    {
                        value = i;
                    }
                    break;
                case StorageType.Double:
                    Match m = Regex.Match(text, @"^([-+]?[0-9]*\.?[0-9]+(?:[eE][-+]?[0-9]+)?)\s*(mm|cm|m|ft|'|in|""|)$");
                    if (m.Success)
                    {
                        double d = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                        string unit = m.Groups[2].Value.Length > 0 ? m.Groups[2].Value : defaultUnit;
                        value = type == ParameterType.Length ? d / PerFoot(unit) : d;
                    }
                    break;
            }
            return value != null;
        }

        /// <summary>The text Revit shows for a stored value.</summary>
        internal static string Format(ParameterType type, object value)
        {
            if (value == null)
            {
                return null;
            }
            switch (type)
            {
                case ParameterType.YesNo:
                    return Convert.ToInt32(value) != 0 ? "Yes" : "No";
                case ParameterType.Length:
                    return Convert.ToDouble(value).ToString("0.####", CultureInfo.InvariantCulture) + "'";
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        private static double PerFoot(string unit)
        {
            switch (unit.ToLowerInvariant())
            {
                case "mm":
                case "millimeters":
                    return 304.8;
                case "cm":
                case "centimeters":
                    return 30.48;
                case "m":
                case "meters":
                    return 0.3048;
                case "in":
                case "inches":
                case "\"":
                    return 12;
                default:
                    return 1;
            }
        }
    }
}
