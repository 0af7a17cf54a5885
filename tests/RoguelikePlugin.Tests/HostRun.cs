using System;
using System.Diagnostics;
using System.IO;

namespace RoguelikePlugin.Tests
{
    /// <summary>
    /// Runs the host example (stubs/Host) as its own process on a script, as the README's start
    /// command does, and returns what it printed.
    /// </summary>
    internal static class HostRun
    {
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
    }
}
