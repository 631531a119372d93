/*
 * JSON request and response types for one product's info. Under MemberSerialization.OptIn, only
 * members marked JsonProperty are written or read. The request stamps the CAD and add-on identity
 * in its constructor, leaving ProductGuid and CloudId to the caller before GetJson. The response
 * holds the product's name, edition and variable data plus a list of BOPCProperty entries.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TaltaTor.Service.AppApi.Dto
{
    [JsonObject(MemberSerialization.OptIn)]
    public class BOPCInfoRequest
    {
        [JsonProperty] public string CadId { get; set; }
        [JsonProperty] public string CadVer { get; set; }
        [JsonProperty] public string AddonVersion { get; set; }
        [JsonProperty] public string ProductGuid { get; set; }
        /// <summary>
        /// Stays 0 when the caller does not set it.
        /// </summary>
        [JsonProperty] public int CloudId { get; set; }

        public BOPCInfoRequest()
        {
            // The global:: prefix is needed because, inside this namespace, the name TaltaTor
            // resolves to the TaltaTor class declared beside it.
            AddonVersion = global::TaltaTor.BrowseContent.VersionInfo.AddOnVersion;
            CadId = global::TaltaTor.BrowseContent.VersionInfo.CadId;
            CadVer = global::TaltaTor.BrowseContent.VersionInfo.CadVersion;
        }

        internal string GetJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class BOPCInfoResponse
    {
        [JsonProperty] public string Name;
        [JsonProperty] public int EditionNumber;
        [JsonProperty] public string LastModified;
        [JsonProperty] public string VariableName;
		[JsonProperty] public Guid VariableGuid;
        [JsonProperty] public List<BOPCProperty> Properties;

        /// <summary>
        /// Pre-filled so that a response without a Properties key leaves an empty list instead of
        /// null.
        /// </summary>
        public BOPCInfoResponse()
        {
            Properties = new List<BOPCProperty>();
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class BOPCProperty
    {
        public BOPCProperty() {}

        [JsonProperty]
        public string VariableName { get; set; }

        [JsonProperty]
        public string Name { get; set; }

        [JsonProperty]
        public string Value { get; set; }
        [JsonProperty]
        public string Type { get; set; }
        [JsonProperty]
        public bool Visible { get; set; }
        [JsonProperty]
        public bool Editable { get; set; }
        [JsonProperty]
        public bool IsRevitParameterInstance { get; set; }
        [JsonProperty]
        public Guid VariableGuid { get; set; }
    }
}
