/*
 * Request and response pair for product guids. The request gathers guid strings through AddProduct
 * and is serialized by GetJson. The response returns GuidItems, each pairing a ProdatUrl with a
 * product guid.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TaltaTor.Service.AppApi.Dto
{
    /// <summary>
    /// Same identity stamping and empty list as TaltaTorInfoRequest, for a batch of product guids.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ProductGuidsRequest
    {
        [JsonProperty] public string CadId { get; set; }
        [JsonProperty] public string CadVer { get; set; }
        [JsonProperty] public string AddonVersion { get; set; }
        [JsonProperty] public List<string> ProductGuids { get; set; }

        public ProductGuidsRequest()
        {
            AddonVersion = global::TaltaTor.BrowseContent.VersionInfo.AddOnVersion;
            CadId = global::TaltaTor.BrowseContent.VersionInfo.CadId;
            CadVer = global::TaltaTor.BrowseContent.VersionInfo.CadVersion;
            ProductGuids = new List<string>();
        }

        /// <summary>
        /// No duplicate check: a guid added twice is sent twice.
        /// </summary>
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
    public class ProductGuidsResponse
    {
        [JsonProperty] public List<GuidItem> GuidItems { get; set; }

        /// <summary>
        /// Pre-filled so that a response without GuidItems leaves an empty list rather than null.
        /// </summary>
        public ProductGuidsResponse()
        {
            GuidItems = new List<GuidItem>();
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class GuidItem
    {
        [JsonProperty] public string ProdatUrl { get; set; }
        /// <summary>
        /// Nullable, so a null guid in the JSON stays null instead of failing deserialization.
        /// </summary>
        [JsonProperty] public Guid? ProductGuid { get; set; }
    }
}
