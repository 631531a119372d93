using System;
using Newtonsoft.Json;
using WebConstants = BIM.Custom.Web.Constants;

namespace TaltaTor.BrowseContent
{
    /// <summary>
    /// Token answer of the sign-in service, saved as JSON in Settings.LoginResult.
    /// </summary>
    public class LoginResult
    {
        [JsonProperty(WebConstants.ClaimTypes.AccessToken)]
        public string AccessToken { get; set; }

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        /// <summary>
        /// UTC time the token ends, set when the token is received.
        /// </summary>
        [JsonProperty(WebConstants.ClaimTypes.ExpiresAt)]
        public DateTime ExpiresAt { get; set; }
    }
}
