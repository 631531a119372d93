/*
 * Process-wide version strings: fixed API and add-on numbers, DLL and build versions from
 * ACHelper, the Revit version, and the installed Internet Explorer major version from the
 * registry. The static constructor fills the defaults and the browser version, and SetApplication
 * later fills the CAD fields.
 */
using System;
using Autodesk.Revit.ApplicationServices;
using Microsoft.Win32;

namespace TaltaTor.BrowseContent
{
    public class VersionInfo
    {
        private static Application m_application;
        public static string ApiVersion { get; private set; }
        public static string AddOnVersion { get; private set; }
        public static string CadVersion { get; private set; }
        public static string CadVersionNumber { get; private set; }
        public static string CadId { get; set; }
        public static string BrowserVersion { get; private set; }
        public static string DllVersion { get; private set; }
        public static int BuildVersion { get; set; }

        static VersionInfo()
        {
            ApiVersion = "2";
            AddOnVersion = "4";
            DllVersion = ACHelper.GetDllVersion();
            BuildVersion = ACHelper.GetBuildVersion();
            CadVersion = "";
            CadId = "Revit";
            BrowserVersion = "0";
            SetBrowserVersion();
        }
        /// <summary>
        /// A null argument is stored as null and leaves both version fields as they were.
        /// </summary>
        public static void SetApplication(Application p_application)
        {
            m_application = p_application;
            if (m_application != null)
            {
                CadVersion = m_application.VersionName;
                CadVersionNumber = m_application.VersionNumber;
            }
        }

        /// <summary>
        /// Sets only CadVersionNumber, never CadVersion. A null argument falls back to 2018.
        /// </summary>
        public static void SetApplication(ControlledApplication p_app)
        {
            if (p_app != null)
            {
                CadVersionNumber = p_app.VersionNumber;
            } else
            {
                CadVersionNumber = "2018";
            }
        }

        /// <summary>
        /// Keeps the text before the first dot as the major version. For example, 11.0.9600 gives
        /// 11, and the 0.0 fallback gives 0. A version with no dot leaves BrowserVersion at its
        /// default of 0.
        /// </summary>
        private static void SetBrowserVersion()
        {
            string version = GetIEVersion();
            if (version == null) return;
            int index = version.IndexOf(".");
            if (index < 0) return;
            BrowserVersion = version.Substring(0, index);
        }

        /// <summary>
        /// Reads a string value under HKEY_LOCAL_MACHINE and trims it. A missing key, missing value
        /// or non-string value gives null.
        /// </summary>
        private static string GetIEVersion(string p_key)
        {
            const string REG_KEY = @"Software\Microsoft\Internet Explorer";
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(REG_KEY))
            {
                if (key == null) return null;
                string version = key.GetValue(p_key) as string;
                if (version == null) return null;
                return version.Trim();
            }
        }

        /// <summary>
        /// Prefers svcVersion over Version, and returns 0.0 when neither holds a non-empty string.
        /// </summary>
        private static string GetIEVersion()
        {
            string version;
            version = GetIEVersion("svcVersion");
            if (!String.IsNullOrEmpty(version)) return version;
            version = GetIEVersion("Version");
            if (!String.IsNullOrEmpty(version)) return version;
            return "0.0";
        }
    }
}
