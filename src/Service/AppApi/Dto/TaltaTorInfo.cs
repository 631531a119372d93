/*
 * Request and response types for object info. The request is stamped with the CAD id, CAD version
 * and add-on version, collects product guids through AddProduct, and is serialized by GetJson. The
 * response lists objects, each with a product id, a modify type, an internal id and its
 * BIMParameter entries. Under MemberSerialization.OptIn, only members marked JsonProperty are read
 * or written.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TaltaTor.Service.AppApi.Dto
{
    [JsonObject(MemberSerialization.OptIn)]
    public class TaltaTorInfoRequest
    {
        [JsonProperty] public string CadId { get; set; }
        [JsonProperty] public string CadVer { get; set; }
        [JsonProperty] public string AddonVersion { get; set; }
        [JsonProperty] public List<string> ProductGuids { get; set; }

        public TaltaTorInfoRequest()
        {
            // The global:: prefix is required here because, inside this namespace, TaltaTor names
            // the class below rather than the root namespace.
            AddonVersion = global::TaltaTor.BrowseContent.VersionInfo.AddOnVersion;
            CadId = global::TaltaTor.BrowseContent.VersionInfo.CadId;
            CadVer = global::TaltaTor.BrowseContent.VersionInfo.CadVersion;
            ProductGuids = new List<string>();
        }

        public void AddProduct(string value)
        {
            ProductGuids.Add(value);
        }

        internal string GetJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class TaltaTorInfoResponse
    {
        /// <summary>
        /// Not initialized, so it is null when the response lacks an Objects key.
        /// </summary>
        [JsonProperty] public List<TaltaTor> Objects { get; set; }
    }

    /// <summary>
    /// Sharing its name with the root namespace makes the unqualified name TaltaTor mean this class
    /// throughout this namespace.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TaltaTor
    {
        [JsonProperty] public string ProductId { get; set; }
        [JsonProperty] public string ModifyType { get; set; }
        [JsonProperty] public int ProductInternalId { get; set; }
        [JsonProperty] public List<BIMParameter> Parameters { get; set; }

        /// <summary>
        /// Pre-filled so an object with no Parameters key has an empty list.
        /// </summary>
        public TaltaTor()
        {
            Parameters = new List<BIMParameter>();
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class BIMParameter
    {
        [JsonProperty] public string BIMParameterName { get; set; }
        [JsonProperty] public string VariableName { get; set; }
        [JsonProperty] public string VariableDescription { get; set; }
        [JsonProperty] public string BIMParameterValue { get; set; }
        [JsonProperty] public string VariableType { get; set; }
        [JsonProperty] public string VariableStyle { get; set; }
        [JsonProperty] public string VariableModifier { get; set; }
        [JsonProperty] public string Obsolete { get; set; }
        [JsonProperty] public string RevitName { get; set; }
        [JsonProperty] public string RevitGroup { get; set; }
        [JsonProperty] public string Modifier { get; set; }
        [JsonProperty] public bool IsLocked { get; set; }
        [JsonProperty] public bool IsVisible { get; set; }
        /// <summary>
        /// A plain string here, unlike the Guid-typed VariableGuid of BOPCProperty, so any text
        /// deserializes without parsing.
        /// </summary>
        [JsonProperty] public string VariableGuid { get; set; }
    }
}
