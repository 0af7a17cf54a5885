using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace RoguelikePlugin.Tests
{
    /// <summary>
    /// Runs the host example (stubs/Host) as its own process on a script, as the README's start
    /// command does, and returns what it printed.
    /// </summary>
    internal static class HostRun
    {
        /// <summary>Runs the script with a fresh data folder, unless env names HOST_DATA_DIR.</summary>
        public static string Script(string script, params (string name, string value)[] env)
        {
            string dir = Path.Combine(Path.GetTempPath(), "roguelike-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string scriptPath = Path.Combine(dir, "script.txt");
            File.WriteAllText(scriptPath, script);
            var psi = new ProcessStartInfo("dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = dir
            };
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
            psi.ArgumentList.Add(scriptPath);
            psi.Environment["HOST_DATA_DIR"] = Path.Combine(dir, "data");
            foreach (var (name, value) in env) psi.Environment[name] = value;
            using (Process p = Process.Start(psi))
            {
                var stderr = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                if (!p.WaitForExit(120000)) { p.Kill(true); throw new TimeoutException("host did not finish:\n" + output); }
                return output + stderr.Result;
            }
        }

        /// <summary>A fresh data folder for HOST_DATA_DIR, with the given files in its BepInEx/config folder.</summary>
        public static string DataDir(params (string name, string text)[] configFiles)
        {
            string config = Path.Combine(Path.GetTempPath(), "roguelike-data-" + Guid.NewGuid().ToString("N"), "BepInEx", "config");
            Directory.CreateDirectory(config);
            foreach (var (name, text) in configFiles) File.WriteAllText(Path.Combine(config, name), text);
            return Path.GetFullPath(Path.Combine(config, "..", ".."));
        }

        /// <summary>What each "screen" command printed, in order.</summary>
        public static List<string> Screens(string output)
        {
            var screens = new List<string>();
            foreach (string part in output.Split("> screen\n").Skip(1))
            {
                int next = part.IndexOf("\n> ", StringComparison.Ordinal);
                screens.Add(next >= 0 ? part.Substring(0, next) : part);
            }
            return screens;
        }
    }
}
