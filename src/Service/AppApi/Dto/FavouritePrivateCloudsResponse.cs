/*
 * JSON response naming an application and its favourite private clouds, each with a name, icon,
 * URL and sort order.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TaltaTor.Service.AppApi.Dto
{
    [JsonObject(MemberSerialization.OptIn)]
    public class FavouritePrivateCloudsResponse
    {
        public FavouritePrivateCloudsResponse()
        {
        }

        [JsonProperty]
        public string Application { get; set; }

        /// <summary>
        /// Not initialized, so it stays null when the JSON lacks the key.
        /// </summary>
        [JsonProperty]
        public List<FavouritePrivateCloudModel> PrivateClouds { get; set; }

    }

    [JsonObject(MemberSerialization.OptIn)]
    public class FavouritePrivateCloudModel
    {
        [JsonProperty]
        public string Name { get; set; }
        [JsonProperty]
        public string Icon { get; set; }
        [JsonProperty]
        public string Url { get; set; }
        [JsonProperty]
        public int SortOrder { get; set; }
    }
}
