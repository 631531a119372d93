/*
 * Supplies the endpoints the content browser uses: fixed API paths, plus a protocol, portal host
 * and API host read from a backend file in the CAD settings folder. The static fields are set from
 * their initializers in order when the class is first used, and each one reads the file again. The
 * file is used only when it has exactly three lines, taken in order as protocol, portal and API
 * host. Otherwise, or for an empty line, the built-in defaults apply.
 */
using System.IO;
using System.Linq;
using TaltaTor;

namespace TaltaTor.BrowseContent
{
    class Defined
    {
        internal const string PRODUCT_PORTAL = "productportal.example";

        internal const string API_POST_TEST = "/app/cad/v1/test";
        internal const string API_POST_PRODUCT_INFO = "/app/cad/v1/TaltaTorInfo";
        internal const string API_POST_PRODUCT_GUIDS = "/app/cad/v1/ProductGuids";
        internal const string API_GET_PRODUCT_FILE = "/app/cad/v1/ProductFile";
        internal const string API_POST_BOPC_INFO = "/app/cad/v1/BOPCinfo";
        internal const string API_POST_PRIVATE_CLOUDS = "/app/cad/v1/FavouritePrivateClouds";
        internal const string API_GET_FEATURED_MANUFACTURER = "/app/cad/v1/featuredbrands/Revit";

        public static string protocol = GetProtocol();
        public static string portal = GetPortal();
        public static string apiprotocol = GetApiProtocol();
        public static string webapi = GetApi();

        private static string GetProtocol()
        {
            var url = GetBackendFile(0);
            if (string.IsNullOrEmpty(url)) url = "https://";

            return url;
        }

        private static string GetPortal()
        {
            var url = GetBackendFile(1);
            if (string.IsNullOrEmpty(url)) url = PRODUCT_PORTAL;

            return url;
        }

        /// <summary>
        /// The API protocol is fixed and never read from the file.
        /// </summary>
        private static string GetApiProtocol()
        {
            return "https://";
        }

        private static string GetApi()
        {
            var url = GetBackendFile(2);
            if (string.IsNullOrEmpty(url)) url = "api.productportal.example";

            return url;
        }

        /// <summary>
        /// index 0, 1 or 2 selects the line; a missing file, or a line count other than three,
        /// returns an empty string, which each caller replaces with its default.
        /// </summary>
        private static string GetBackendFile(int index)
        {
            var url = string.Empty;

            // The folder and the file name are concatenated directly, with no separator added.
            var fileName = TaltaTor.Config.Instance.CadSettingsFolder + Constants.BACKEND_FILE;
            if (File.Exists(fileName))
            { 
                var lines = File.ReadLines(fileName);
                if (lines.Count() == 3)
                { 
                    url = lines.ToList()[index];
                }
            }

            return url;
        }
    }
}
