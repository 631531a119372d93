/*
 * JSON models for a type-list entry and for parameter settings, serialized with Newtonsoft in
 * opt-in mode so that only members marked JsonProperty are written. ParametersModel holds
 * maintenance flags and a list of parameter definitions. Its GetValue finds the definition whose
 * Name matches an ACParameter's RevitName and lets that definition format the value. Both LoadJson
 * methods deserialize and then call Upgrade, and return a fresh default model when the input is
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using TaltaTor.Library.Extensions;
using Newtonsoft.Json;

namespace TaltaTor.BrowseContent.Models
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [JsonObject(MemberSerialization.OptIn)]
    public class TypeModel
    {
        private const int VERSION_NUMBER = 2;

        /// <summary>
        /// Of TypeModel's members only Version is marked for JSON, so GetJson writes just the
        /// version number. The element, name, category and check state are never round-tripped.
        /// </summary>
        public Element RvtElement { get; set; }

        [JsonProperty]
        internal int Version { get; set; }
        public string Name { get; set; }
        public string Category { get; set; }
        public bool Checked { get; set; }

        public TypeModel()
        {
            Version = VERSION_NUMBER;
        }

        public TypeModel(string category, Element element)
        {
            RvtElement = element;
            Name = element.Name;
            Category = category;
        }

        public void Upgrade()
        {
            this.Version = VERSION_NUMBER;
        }

        /// <summary>
        /// Display text, for example category Walls and name Basic Wall give "Walls: Basic Wall".
        /// </summary>
        public override string ToString()
        {
            return Category + @": " + Name;
        }

        public static TypeModel LoadJson(string json)
        {
            if (!json.IsEmpty())
            {
                TypeModel model = JsonConvert.DeserializeObject<TypeModel>(json);
                model.Upgrade();
                return model;
            }

            return new TypeModel();
        }


        public string GetJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [JsonObject(MemberSerialization.OptIn)]
    public class ParametersModel
    {
        private const int VERSION_NUMBER = 2;
        
        [JsonProperty]
        public bool ForceUpdate { get; set; }

        [JsonProperty]
        public bool ResetDialogs { get; set; }

        [JsonProperty]
        public bool ClearCache { get; set; }

        [JsonProperty]
        public bool ClearCookies { get; set; }

        [JsonProperty]
        internal int Version { get; set; }


        [JsonProperty]
        public List<TaltaTorParameterModel> TaltaTorParameters { get; set; }

        /// <summary>
        /// A fresh model has an empty parameter list and all four flags false.
        /// </summary>
        public ParametersModel()
        {
            Version = VERSION_NUMBER;
            TaltaTorParameters = new List<TaltaTorParameterModel>();
            ForceUpdate = false;
        }

        public void Upgrade()
        {
            // Data saved at version 1 gets ForceUpdate switched on. For example, JSON with Version
            // 1 and ForceUpdate false loads as ForceUpdate true with Version 2. JSON with no
            // Version keeps the constructor's 2, so it is not treated as old.
            if (Version == 1)
            {
                ForceUpdate = true;
            }
            Version = VERSION_NUMBER;
        }

        public static ParametersModel LoadJson(string json)
        {
            if (!json.IsEmpty())
            {
                ParametersModel model = JsonConvert.DeserializeObject<ParametersModel>(json);
                model.Upgrade();
                return model;
            }

            return new ParametersModel();
        }

        public string GetJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        internal string GetValue(ACParameter p_parameter)
        {
            // Takes the first definition matched through IsEqualTo. When none matches, the result
            // is null, not the raw parameter value.
            TaltaTorParameterModel para = TaltaTorParameters.Where(p => p.Name.IsEqualTo(p_parameter.RevitName)).FirstOrDefault();

            if (para != null)
            {
                return para.GetValue(p_parameter);
            }

            return null;
        }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [JsonObject(MemberSerialization.OptIn)]
    public class TaltaTorParameterModel
    {
        [JsonProperty]
        public string Name { get; set; }

        [JsonProperty]
        public string Guid { get; set; }

        [JsonProperty]
        public string RevitType { get; set; }

        public TaltaTorParameterModel()
        {
        }

        /// <summary>
        /// The System.Guid constructor throws on null or malformed text.
        /// </summary>
        public System.Guid GetGuid()
        {
            return new System.Guid(this.Guid);
        }

        /// <summary>
        /// Only a RevitType that IsEqual matches to Length maps to a length type. Every other value
        /// falls back to text.
        /// </summary>
        public ParameterType GetParameterType()
        {
            if (RevitType.IsEqual("Length"))
            {
                return ParameterType.Length;
            }

            return ParameterType.Text;
        }

        /// <summary>
        /// A unit is appended only for Length definitions, chosen from the text GetBetween extracts
        /// between "(" and ")" in VariableDescription. For example, value 250 with Width (mm) gives
        /// 250mm, and 10 with Depth (inches) gives 10 followed by a double quote. Any other unit,
        /// and any non-Length type, returns the value unchanged.
        /// </summary>
        internal string GetValue(ACParameter p_parameter)
        {
            string result = p_parameter.BIMParameterValue;
            string parenthesis = p_parameter.VariableDescription.GetBetween("(", ")");
            if (RevitType.IsEqual("Length"))
            {

                if (parenthesis.IsEqualTo("mm"))
                {
                    return p_parameter.BIMParameterValue +"mm";
                } else if (parenthesis.IsEqualTo("inches"))
                {
                    return p_parameter.BIMParameterValue + "\"";
                }

                return result;
            }

            return result;
        }
    }
}
