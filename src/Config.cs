/*
 * Lazily creates one shared configuration object whose constructor resolves the user settings
 * folder from the saved Settings.Default value, falling back to a default under My Documents and
 * then to the temp path. From that folder it derives the per-CAD-version folder, its Models
 * subfolder and the shared parameter file path. GetParameterSettings reads parameters.json beside
 * the add-in DLL. When that file requests a forced update, it calls
 * ACHelper.DeleteSharedParameterFile and writes the file back with the flag cleared.
 * GetPluginSettings turns saved one-shot flags into in-memory properties for the session, and
 * static helpers get, set and save one UI setting.
 */
using System;
using System.Windows.Forms;
using TaltaTor.BrowseContent;
using TaltaTor.BrowseContent.Models;
using TaltaTor.BrowseContent.Properties;
using TaltaTor.Library;
using TaltaTor.Library.Extensions;

namespace TaltaTor
{
    internal class Config
    {
	    private const string PRODUCT_NAME = "TaltaTor® App";
	    private const string VENDOR = "BIMO";
	    public static string ProductName
		{
            get { return PRODUCT_NAME;  }
		}
        public static string Vendor
        {
            get { return VENDOR; }
        }
        internal const string NO_CONNECTION = "Seems like there is a connection issue, please check your internet access.";
        internal const string SELECT_ONE = "Please select an object.";
        internal const string SELECT_ONLY_ONE = "You can only select one object at the time.";
        /// <summary>
        /// CREATE_FOLDER and FOLDER_DOESNOT_EXIST hold a {0} slot for string.Format to fill with a
        /// folder name.
        /// </summary>
        internal const string CREATE_FOLDER = "Please create the folder \"{0}\" manually.";
        internal const string NOT_RFA = "Sorry, seems like the product you are downloading is not a .rfa/.rvt/.rte-file.";
        internal const string NO_VALID_URL = "Sorry, the object has no valid TaltaTor URL.";
        internal const string NO_PROPERTIES = "No Properties update available.";
        internal const string NO_UPDATES = "No product update available.";
        internal const string FOLDER_DOESNOT_EXIST = "Folder {0} does not exist.";
        
        //---------------
        private static Config _instance;

        /// <summary>
        /// Private, so Instance is the only way to get an object; the folder properties are already
        /// filled when Instance first returns.
        /// </summary>
        private Config()
        {
		    GetUserSettingsFolder();
		}

		public static Config Instance
		{
			get
			{
				if (_instance == null)
					_instance = new Config();

				return _instance;
			}
		}

		public string UserSettingsFolder { get; set; }

		public string CadSettingsFolder { get; set; }

		public string ModelFolder { get; set; }

		public string SharedParameterFileName { get; set; }

		/// <summary>
		/// Despite its name it returns nothing and only sets the folder properties. When the
		/// setting is empty, it stores the My Documents default through SetUserSettingsFolder,
		/// which saves and calls back into this method with a non-empty value, so it recurses once.
		/// </summary>
		public void GetUserSettingsFolder()
		{
			string value = Settings.Default.UserSettingsFolder;
			if (string.IsNullOrEmpty(value))
			{
				SetUserSettingsFolder(GetDefaultTaltaTorDirectory());
				return;
			}

			// A saved folder that is missing is created here; any failure is swallowed and left to
			// the temp fallback below.
			if (!System.IO.Directory.Exists(value))
			{
				try
				{
					System.IO.Directory.CreateDirectory(value);
				}
				catch (Exception)
				{
					// handled by the fallback below
				}
			}

			//If the directory still does not exist, use the Temp directory
			if (!System.IO.Directory.Exists(value))
				value = System.IO.Path.GetTempPath().EnsureEndsWithBackslash();
			// The temp fallback is not saved to Settings, so the next start tries the saved folder
			// again. If even the temp folder is missing, the properties keep their previous
			// values, which are null on first use.
			if (System.IO.Directory.Exists(value))
			{
				//The shared parameter, and the Model folder are created within the version directory, since each CAD has its own version
				UserSettingsFolder = value;
				// Example: a value of D:\Cfg\ with a CadVersionNumber of 2021 gives D:\Cfg\2021\,
				// then D:\Cfg\2021\Models\ and D:\Cfg\2021\TaltaTorAWS_SharedParameters.txt.
				// CreateDirectory also makes the version folder on the way.
				CadSettingsFolder = value + VersionInfo.CadVersionNumber.EnsureEndsWithBackslash();
				ModelFolder = CadSettingsFolder + Constants.MODEL_DIR.EnsureEndsWithBackslash();
				if (!System.IO.Directory.Exists(ModelFolder))
					System.IO.Directory.CreateDirectory(ModelFolder);
				SharedParameterFileName = CadSettingsFolder + Constants.SHARED_PARAM_FILE;
			}
		}

		private string GetDefaultTaltaTorDirectory()
		{
			return FileUtils.GetMyDocuments().EnsureEndsWithBackslash() + Constants.TALTATOR_DIR.EnsureEndsWithBackslash();
		}

		/// <summary>
		/// Saves the folder and re-derives every path from it at once.
		/// </summary>
		public void SetUserSettingsFolder(string value)
		{
			Settings.Default.UserSettingsFolder = value.EnsureEndsWithBackslash();
			Settings.Default.Save();
			GetUserSettingsFolder();
		}

		public ParametersModel GetParameterSettings()
		{
			// Store if the parameterfile should be updated
			bool updateParameterFile = false;

			// The file name of the Parameters to save and/or load
			string parameterFileName = ACHelper.GetDllPath().EnsureEndsWithBackslash() + "parameters.json";

			string parameterFileData = string.Empty;
			if (System.IO.File.Exists(parameterFileName))
				parameterFileData = System.IO.File.ReadAllText(parameterFileName);

			// Load the ParametersModel class, and get the default parameter set, if file does not exist, or failed
			ParametersModel parameters = ParametersModel.LoadJson(parameterFileData);

			if (parameters.ForceUpdate)
			{
				// Delete the taltator shared parameter file (this will update all taltator objects on next load)
				ACHelper.DeleteSharedParameterFile();
				//Reset the force
				parameters.ForceUpdate = false;
				updateParameterFile = true;
			}

			// The file is written back only after ForceUpdate was cleared, so a forced update acts
			// on one call and not on the next.
			if (updateParameterFile)
				System.IO.File.WriteAllText(parameterFileName, parameters.GetJson());

			return parameters;
		}

        public void GetPluginSettings()
        {
            // The body runs once per Config object; later calls return at once, even after an
            // exception below.
            if (!Initialized)
            {
                bool updateSettings = false;

                // The file name of the Parameters to load
                string parameterFileName = ACHelper.GetDllPath().EnsureEndsWithBackslash() + "parameters.json";

                string parameterFileData = string.Empty;
                if (System.IO.File.Exists(parameterFileName))
                    parameterFileData = System.IO.File.ReadAllText(parameterFileName);

                // Reset on version change
                try
                {
	                // Settings saved with a version below 9 are reset to defaults and stamped 9,
	                // so later starts skip this step. The flag checks below then read the default
	                // values.
	                if (Settings.Default.SettingsVersion < 9)
	                {
		                Settings.Default.Reset();
		                Settings.Default.SettingsVersion = 9;
		                updateSettings = true;
	                }

					// Each one-shot flag moves from saved settings into memory and is cleared in
					// storage, so it acts on this session only.
					if (Settings.Default.ForceLogin)
					{
						ForceLogin = true;
						Settings.Default.ForceLogin = false;
						updateSettings = true;
					}

					if (Settings.Default.ClearCache)
					{
						ClearCache = true;
						Settings.Default.ClearCache = false;
						updateSettings = true;
					}

					if (Settings.Default.ClearCookies)
					{
						ClearCookies = true;
						Settings.Default.ClearCookies = false;
						updateSettings = true;
					}

					// Saves only when something changed; any exception in this block is ignored,
					// and Initialized is still set.
					if (updateSettings)
						Settings.Default.Save();
				}
                catch (Exception)
                {
                    // ignored
                }

                Initialized = true;
            }
        }

        public bool Initialized { get; set; }
        public bool ClearCache { get; set; }
        public bool ClearCookies { get; set; }
        public bool ForceLogin { get; set; }
        public string LastProductUrl { get; set; }

        internal static string GetUiBimSupplyModel()
        {
            return Settings.Default.UiBimSupplyModel;
        }

        /// <summary>
        /// Changes the in-memory setting only; SaveSettings must run for it to survive a restart.
        /// </summary>
        internal static void SetUiBimSupplyModel(string value)
        {
            Settings.Default.UiBimSupplyModel = value;
        }

        internal static void SaveSettings()
        {
            Settings.Default.Save();
        }

        /// <summary>
        /// Reads and clears ForceLogin: the first call after it was set returns true, and later
        /// calls return false until it is set again.
        /// </summary>
        internal bool IsForceLogin()
        {
            if (ForceLogin)
            {
                ForceLogin = false;
                return true;
            }

            return ForceLogin;
        }
    }
}
