/*
 * Seeds the user's level and script folders with bundled samples on first run. Each sample is
 * copied only when its user root folder does not exist yet and the bundled folder does. The two
 * copies run in separate try blocks, so a failure in one is logged and the other still runs.
 */
using System;
using System.IO;
using File = System.IO.File;
using Franca;

namespace RalsaFen
{
    public static class DefaultMods
    {
        private static readonly string customLevelDir = Platform.NormalizePath("mods/customlevel-sample");
        private static readonly string scriptDir = Platform.NormalizePath("mods/ghostzilla-sample");

        public static void CopyFiles()
        {
            // Copy custom level sample
            var destLevelDir = Path.Combine(Paths.UserLevelRoot, "customlevel-sample");
            try
            {
                // Once the root exists, even after a copy that stopped partway, later runs skip
                // this step. Only top-level files are copied; subfolders are left out.
                if (!Directory.Exists(Paths.UserLevelRoot) && Directory.Exists(customLevelDir))
                {
                    Directory.CreateDirectory(destLevelDir);
                    foreach (var file in Directory.GetFiles(customLevelDir))
                    {
                        string destFile = Platform.CombinePaths(destLevelDir, Platform.GetFileName(file));

                        Console.WriteLine("Copying '" + file + "' to '" + destFile + "'");
                        // File.Copy without overwrite throws if the target exists, which ends the
                        // rest of this sample's copy.
                        File.Copy(file, destFile);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unable to copy default custom level to destination: " + ex.Message);
            }

            // Copy interactive scripting sample
            var destScriptDir = Path.Combine(Paths.UserScriptRoot, "ghostzilla-sample");
            try
            {
                if (!Directory.Exists(Paths.UserScriptRoot) && Directory.Exists(scriptDir))
                {
                    Directory.CreateDirectory(destScriptDir);
                    foreach (var file in Directory.GetFiles(scriptDir))
                    {
                        string destFile = Platform.CombinePaths(destScriptDir, Platform.GetFileName(file));

                        Console.WriteLine("Copying '" + file + "' to '" + destFile + "'");
                        File.Copy(file, destFile);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unable to copy default minigame sample to destination: " + ex.Message);
            }
        }
    }
}
