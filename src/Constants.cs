/*
 * File, folder and shared parameter group names kept as compile-time constants; Config builds its
 * paths from TALTATOR_DIR, MODEL_DIR and SHARED_PARAM_FILE.
 */
namespace TaltaTor
{
    internal class Constants
    {
        internal const string TALTATOR_DIR = "TaltaTor";
        internal const string MODEL_DIR = "Models";
        internal const string BACKEND_FILE = "backend.txt";
        internal const string USER_KEY = "userkey.txt";
        internal const string SHARED_PARAM_FILE = "TaltaTorAWS_SharedParameters.txt";
        internal const string TALTATOR_SP_GROUP_NAME = "TaltaTorAWS";
    }
}
