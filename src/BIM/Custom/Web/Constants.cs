namespace BIM.Custom.Web
{
    /// <summary>
    /// Constants for usage in custom UI
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// AntiForgery token cookie name
        /// </summary>
        public const string AntiForgeryTokenCookieName = "bo.xsrf";

        /// <summary>
        /// Authentication cookie name
        /// </summary>
        public const string AuthCookieName = "bo.sid";

        /// <summary>
        /// Language query string parameter name
        /// </summary>
        public const string LanguageParameterName = "locale";

        /// <summary>
        /// Type name for logout cookie authentication
        /// </summary>
        public const string LogoutAuthTypeName = "Logout";

        /// <summary>
        /// Logout cookie name
        /// </summary>
        public const string LogoutCookieName = "bo.lid";

        /// <summary>
        /// Type name for temporary logout cookie authentication
        /// </summary>
        public const string LogoutTempAuthTypeName = "TempLogout";

        /// <summary>
        /// Temporary logout cookie name
        /// </summary>
        public const string LogoutTempCookieName = "bo.tmp.logout";

        /// <summary>
        /// UI language cookie name
        /// </summary>
        public const string UiLanguageCookieName = "bo.locale";

        /// <summary>
        /// Query string parameter names used in change locale request
        /// </summary>
        public static class ChangeLocaleParameterNames
        {
            /// <summary>
            /// URL to return to after changing locale
            /// </summary>
            public const string ReturnUrl = "redirect";
        }

        /// <summary>
        /// OAuth token response parameter names
        /// </summary>
        public static class ClaimTypes
        {
            /// <summary>
            /// Access token
            /// </summary>
            public const string AccessToken = "access_token";

            /// <summary>
            /// Comma separated cad information string
            /// </summary>
            public const string AppCadInformation = "app_cad_information";

            /// <summary>
            /// Token expires at Utc time
            /// </summary>
            public const string ExpiresAt = "expires_at";

            /// <summary>
            /// Refresh token
            /// </summary>
            public const string RefreshToken = "refresh_token";

            /// <summary>
            /// Session state
            /// </summary>
            public const string SessionState = "session_state";
        }

        /// <summary>
        /// Query string parameter names used in CAD login request with cad information
        /// </summary>
        public static class LoginCadInformationParameterNames
        {
            /// <summary>
            /// Cad addon version
            /// </summary>
            public const string AddonVersion = "addonversion";

            /// <summary>
            /// Cad API version
            /// </summary>
            public const string ApiVersion = "apiversion";

            /// <summary>
            /// Cad platform name
            /// </summary>
            public const string CadPlatform = "cadplatform";

            /// <summary>
            /// Cad version
            /// </summary>
            public const string CadVersion = "cadversion";

            /// <summary>
            /// Internet Explorer version in client environment
            /// </summary>
            public const string IeVersion = "ieversion";
        }

        /// <summary>
        /// Query string parameter names used in CAD login request with obsolete cad information
        /// </summary>
        public static class LoginCadObsoleteParameterNames
        {
            /// <summary>
            /// Api key
            /// </summary>
            public const string ApiKey = "apikey";

            /// <summary>
            /// URL to return to after login
            /// </summary>
            public const string ReturnUrl = "redirect";
        }

        /// <summary>
        /// Query string parameter names used in CAD login request without parameters
        /// </summary>
        public static class LoginCadParameterNames
        {
            /// <summary>
            /// Access token
            /// </summary>
            public const string AccessToken = "accesstoken";

            /// <summary>
            /// URL to return to after login
            /// </summary>
            public const string ReturnUrl = "redirect";
        }

        /// <summary>
        /// Query string parameter names used in login request
        /// </summary>
        public static class LoginParameterNames
        {
            /// <summary>
            /// Local login hint
            /// </summary>
            public const string LoginHint = "hint";

            /// <summary>
            /// URL to return to after login
            /// </summary>
            public const string ReturnUrl = "redirect";

            /// <summary>
            /// Service name
            /// </summary>
            public const string Service = "service";
        }

        /// <summary>
        /// Query string parameter names used in logout request
        /// </summary>
        public static class LogoutParameterNames
        {
            /// <summary>
            /// Application id
            /// </summary>
            public const string Apps = "apps";

            /// <summary>
            /// URL to return to after logout
            /// </summary>
            public const string ReturnUrl = "redirect";
        }

        /// <summary>
        /// IdentityServer scopes
        /// </summary>
        public static class Scopes
        {
            /// <summary>
            /// Analytics API access scope
            /// </summary>
            public const string AnalyticsApi = "analytics_api";

            /// <summary>
            /// App API access scope
            /// </summary>
            public const string AppApi = "app_api";

            /// <summary>
            /// Portal UI access scope
            /// </summary>
            public const string Portal = "portal";

            /// <summary>
            /// BimSupply API access scope
            /// </summary>
            public const string BimSupplyApi = "bimsupply_api";

            /// <summary>
            /// Scope for asking for refresh token
            /// </summary>
            public const string OfflineAccess = "offline_access";
        }

        /// <summary>
        /// URL names used in services
        /// </summary>
        public static class ServiceNames
        {
            /// <summary>
            /// Account service
            /// </summary>
            public const string Account = "account";

            /// <summary>
            /// Analytics service
            /// </summary>
            public const string Analytics = "analytics";

            /// <summary>
            /// BIMail service
            /// </summary>
            public const string BimMail = "bimail";

            /// <summary>
            /// Portal service
            /// </summary>
            public const string Portal = "portal";
        }
    }
}
