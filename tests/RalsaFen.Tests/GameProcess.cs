using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace RalsaFen.Tests
{
    /// <summary>
    /// Runs the built game as its own process, as a player starts it: the input lines are its
    /// keyboard, its `screen:` lines are the screen, and its saves live under a temporary
    /// XDG_DATA_HOME that several runs may share.
    /// </summary>
    public sealed class GameProcess
    {
        public string DataHome { get; } = Path.Combine(Path.GetTempPath(), "ralsafen-test-" + Guid.NewGuid().ToString("N"));

        public string StoragePath => Path.Combine(this.DataHome, "RalsaFen");

        public int ExitCode { get; private set; }

        public string Output { get; private set; }

        public IEnumerable<string> Screens => this.Output.Split('\n').Where(l => l.StartsWith("screen: ")).Select(l => l.Substring(8).TrimEnd('\r'));

        /// <summary>
        /// A config that has had its keyboard preset chosen, so the title menu comes at once.
        /// </summary>
        public static GameProcess WithConfig(string options)
        {
            var game = new GameProcess();
            Directory.CreateDirectory(game.StoragePath);
            File.WriteAllText(Path.Combine(game.StoragePath, "deviceconfig.json"),
                "{\"Options\":{" + options + "},\"ChoseKbPreset\":true,\"ConfigVersion\":\"1.0.0.0\"}");
            return game;
        }

        public GameProcess Run(string keyboard, params string[] args)
        {
            var info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "RalsaFen.dll"));
            foreach (string arg in args)
                info.ArgumentList.Add(arg);
            info.Environment["XDG_DATA_HOME"] = this.DataHome;
            using (Process process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                process.StandardInput.Write(keyboard);
                process.StandardInput.Close();
                if (!process.WaitForExit(180000))
                {
                    process.Kill(true);
                    throw new TimeoutException("The game did not end at the end of its input.");
                }
                this.ExitCode = process.ExitCode;
                this.Output = output.Result + error.Result;
            }
            return this;
        }

        /// <summary>
        /// Whether some screen shows every one of the texts at once.
        /// </summary>
        public bool Showed(params string[] texts)
        {
            return this.Screens.Any(s => texts.All(s.Contains));
        }
    }
}
