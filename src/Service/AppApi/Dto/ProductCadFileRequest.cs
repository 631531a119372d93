/*
 * Request carrying CAD id, CAD version, add-on version and a CAD file guid. Unlike the other
 * requests, nothing is set at construction, so the caller fills every field.
 */
namespace TaltaTor.Service.AppApi.Dto
{
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class ProductCadFileRequest
    {
        [Newtonsoft.Json.JsonProperty]
        public string CadId { get; set; }
        [Newtonsoft.Json.JsonProperty]
        public string CadVer { get; set; }
        [Newtonsoft.Json.JsonProperty]
        public string AddonVersion { get; set; }
        [Newtonsoft.Json.JsonProperty]
        public string ProductCadFileGuid { get; set; }
    }
}
