/*
 * Builds and caches the folder paths for user scripts, user levels, bundled scripts, saves and
 * config. Each root is computed on first access and then stored, so later calls return the same
 * string. Saves and config share one storage folder.
 */
using Franca;

namespace RalsaFen
{
    public static class Paths
    {
        const string preferredStorageDir = "RalsaFen";

        const string scriptRoot = "scripts";
        const string levelRoot = "levels";

        static string userScriptRoot;
        static string userLevelRoot;
        static string internalScriptRoot;
        static string saveRoot;
        static string configRoot;

        public static string UserScriptRoot
        {
            get
            {
                // The ?? assignment computes the path once, but a null result would be recomputed
                // on the next call.
                return userScriptRoot ?? (userScriptRoot = Platform.CombinePaths(Platform.GetStoragePath(preferredStorageDir), scriptRoot));
            }
        }

        public static string UserLevelRoot
        {
            get
            {
                return userLevelRoot ?? (userLevelRoot = Platform.CombinePaths(Platform.GetStoragePath(preferredStorageDir), levelRoot));
            }
        }

        public static string InternalScriptRoot
        {
            get
            {
                // Reads Core.Content, so the first access must come after content has been set up.
                return internalScriptRoot ?? (internalScriptRoot = Platform.CombinePaths(Platform.AppContentPath, Core.Content.ContentRoot, scriptRoot));
            }
        }

        public static string SaveRoot
        {
            get
            {
                return saveRoot ?? (saveRoot = Platform.GetStoragePath(preferredStorageDir));
            }
        }

        /// <summary>
        /// Not cached, so it asks the platform on each call. It gives the same path as
        /// GetFullConfigPath for the same file name.
        /// </summary>
        public static string GetFullSavePath(string filename)
        {
            return Platform.GetStoragePath(preferredStorageDir, filename);
        }

        public static string ConfigRoot
        {
            get
            {
                return configRoot ?? (configRoot = Platform.GetStoragePath(preferredStorageDir));
            }
        }

        public static string GetFullConfigPath(string filename)
        {
            return Platform.GetStoragePath(preferredStorageDir, filename);
        }
	}
}
