// Stand-in for the Franca engine's Platform (written from its callers).
using System;
using System.Diagnostics;
using System.IO;

namespace Franca
{
    /// <summary>
    /// The operating system, the clock and file paths.
    /// </summary>
    public static class Platform
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        /// <summary>"Windows", "Linux", "macOS" or "Unknown".</summary>
        public static string OS =>
            OperatingSystem.IsWindows() ? "Windows" :
            OperatingSystem.IsLinux() ? "Linux" :
            OperatingSystem.IsMacOS() ? "macOS" : "Unknown";

        /// <summary>Real time since the program started.</summary>
        public static TimeSpan Time => clock.Elapsed;

        public static string PathSeparator => Path.DirectorySeparatorChar.ToString();

        /// <summary>The folder the program and its content are in.</summary>
        public static string AppContentPath => AppContext.BaseDirectory;

        public static string CombinePaths(params string[] paths)
        {
            return Path.Combine(paths);
        }

        public static string GetFileName(string path)
        {
            return Path.GetFileName(path);
        }

        public static string GetFileNameWithoutExtension(string path)
        {
            return Path.GetFileNameWithoutExtension(path);
        }

        /// <summary>The extension without its dot, or "" when there is none.</summary>
        public static string GetExtension(string path)
        {
            return Path.GetExtension(path).TrimStart('.');
        }

        public static string RemoveExtension(string path)
        {
            return Path.ChangeExtension(path, null);
        }

        public static string GetDirectory(string path)
        {
            return Path.GetDirectoryName(path);
        }

        public static string GetFullPath(string path)
        {
            return Path.GetFullPath(path);
        }

        /// <summary>
        /// Turns both kinds of slash into the given separator, or the platform's one when it is
        /// null.
        /// </summary>
        public static string NormalizePath(string path, string separator = null)
        {
            separator = separator ?? PathSeparator;
            return path.Replace("\\", separator).Replace("/", separator);
        }

        /// <summary>
        /// The folder for the program's own files (saves, config, mods):
        /// $XDG_DATA_HOME/dir, else ~/.local/share/dir. It is created if missing.
        /// </summary>
        public static string GetStoragePath(string dir)
        {
            var root = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
            var path = Path.Combine(root, dir);
            Directory.CreateDirectory(path);
            return path;
        }

        public static string GetStoragePath(string dir, string filename)
        {
            return Path.Combine(GetStoragePath(dir), filename);
        }

        /// <summary>
        /// Opening a browser is left out: the address is only written to the console.
        /// </summary>
        public static void OpenUrl(string url, bool newWindow)
        {
            Console.WriteLine("Open URL: " + url);
        }
    }
}
