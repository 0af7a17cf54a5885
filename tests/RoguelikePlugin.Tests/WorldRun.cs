using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RoguelikePlugin.Tests
{
    /// <summary>
    /// One host run on its own data folder, which may hold a saved profile before the run (as a
    /// returning player's has), with the engine's random numbers seeded; afterwards the output,
    /// what each "screen" printed, and the profile the plug-in saved.
    /// </summary>
    internal sealed class WorldRun
    {
        private const string ProfileName = "Roguelike.Profile.Host_Game.txt";
        private readonly string data;

        public string Output { get; }

        public List<string> Screens { get; }

        private WorldRun(string data, string output)
        {
            this.data = data;
            Output = output;
            Screens = HostRun.Screens(output);
        }

        /// <summary>Runs the script; profile lines (key=value) are saved first unless null.</summary>
        public static WorldRun Start(string script, string[] profile = null, int seed = 12345)
        {
            string data = profile != null ? HostRun.DataDir((ProfileName, string.Join("\n", profile) + "\n")) : HostRun.DataDir();
            return new WorldRun(data, HostRun.Script(script, ("HOST_DATA_DIR", data), ("HOST_RANDOM_SEED", seed.ToString())));
        }

        /// <summary>The value the plug-in saved for the key in its profile.</summary>
        public string Saved(string key) =>
            File.ReadAllLines(Path.Combine(data, "BepInEx", "config", ProfileName)).Single(l => l.StartsWith(key + "=", StringComparison.Ordinal)).Substring(key.Length + 1);
    }
}
