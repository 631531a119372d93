using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Web;
using WebConstants = BIM.Custom.Web.Constants;
using Newtonsoft.Json;
using TaltaTor.BrowseContent.Properties;
using TaltaTor.Library.Extensions;

namespace TaltaTor.BrowseContent
{
    /// <summary>
    /// Application token of the catalogue: got from the sign-in service, kept in the user settings.
    /// </summary>
    public static class Auth
    {
        private static LoginResult m_loginResult;

        /// <summary>
        /// Asks the sign-in service for a client-credentials token of the scope; null on failure.
        /// </summary>
        public static LoginResult GetApplicationToken(string p_scope)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    var form = new NameValueCollection
                    {
                        { "grant_type", "client_credentials" },
                        { "client_id", VersionInfo.CadId },
                        { "scope", p_scope }
                    };
                    var answer = client.UploadValues(Defined.protocol + Defined.portal + "/account/connect/token", form);
                    var result = JsonConvert.DeserializeObject<LoginResult>(Encoding.UTF8.GetString(answer));
                    result.ExpiresAt = DateTime.UtcNow.AddSeconds(result.ExpiresIn);
                    return result;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Uses the saved token unless a login is forced or it is missing or expired; a new
        /// token is saved.
        /// </summary>
        public static void Login()
        {
            Config.Instance.GetPluginSettings();
            var saved = Settings.Default.LoginResult;
            m_loginResult = saved.IsEmpty() ? null : JsonConvert.DeserializeObject<LoginResult>(saved);
            if (Config.Instance.IsForceLogin() || IsTokenExpired())
            {
                m_loginResult = GetApplicationToken(WebConstants.Scopes.AppApi);
                if (m_loginResult != null)
                {
                    Settings.Default.LoginResult = JsonConvert.SerializeObject(m_loginResult);
                    Settings.Default.Save();
                }
            }
        }

        /// <summary>
        /// False, with Config.NO_CONNECTION in the message, when there is no valid token.
        /// </summary>
        public static bool IsTokenValid(ref string p_message)
        {
            if (IsTokenExpired())
            {
                p_message = Config.NO_CONNECTION;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Authorization header value of the token.
        /// </summary>
        public static string GetBearer()
        {
            return "Bearer " + m_loginResult.AccessToken;
        }

        /// <summary>
        /// True when there is no token or its time is over.
        /// </summary>
        public static bool IsTokenExpired()
        {
            return m_loginResult == null || m_loginResult.ExpiresAt <= DateTime.UtcNow;
        }

        /// <summary>
        /// True when the token has less than five minutes left.
        /// </summary>
        public static bool IsTokenOld()
        {
            return m_loginResult == null || m_loginResult.ExpiresAt - DateTime.UtcNow < TimeSpan.FromMinutes(5);
        }

        /// <summary>
        /// The portal's CAD sign-in page with the CAD information in the query and the token and
        /// the address to go on to posted as a form.
        /// </summary>
        public static URLParams AutoLogon2(string p_url)
        {
            var query = string.Format("{0}={1}&{2}={3}&{4}={5}&{6}={7}&{8}={9}",
                WebConstants.LoginCadInformationParameterNames.AddonVersion, HttpUtility.UrlEncode(VersionInfo.AddOnVersion),
                WebConstants.LoginCadInformationParameterNames.ApiVersion, HttpUtility.UrlEncode(VersionInfo.ApiVersion),
                WebConstants.LoginCadInformationParameterNames.CadPlatform, HttpUtility.UrlEncode(VersionInfo.CadId),
                WebConstants.LoginCadInformationParameterNames.CadVersion, HttpUtility.UrlEncode(VersionInfo.CadVersionNumber),
                WebConstants.LoginCadInformationParameterNames.IeVersion, HttpUtility.UrlEncode(VersionInfo.BrowserVersion));
            var form = string.Format("{0}={1}&{2}={3}",
                WebConstants.LoginCadParameterNames.AccessToken, HttpUtility.UrlEncode(m_loginResult.AccessToken),
                WebConstants.LoginCadParameterNames.ReturnUrl, HttpUtility.UrlEncode(p_url));
            return new URLParams
            {
                Url = Defined.protocol + Defined.portal + "/" + WebConstants.ServiceNames.Account + "/cadlogin?" + query,
                PostData = form,
                ExtraHeaders = "Content-Type: application/x-www-form-urlencoded"
            };
        }
    }
}
