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
        private const string ProfilePath = "BepInEx/config/Roguelike.Profile.Host_Game.txt";
        private readonly string data;

        public string Output { get; }

        public List<string> Screens { get; }

        private WorldRun(string data, string output)
        {
            this.data = data;
            Output = output;
            Screens = new List<string>();
            foreach (string part in output.Split("> screen\n").Skip(1))
            {
                int next = part.IndexOf("\n> ", StringComparison.Ordinal);
                Screens.Add(next >= 0 ? part.Substring(0, next) : part);
            }
        }

        /// <summary>Runs the script; profile lines (key=value) are saved first unless null.</summary>
        public static WorldRun Start(string script, string[] profile = null, int seed = 12345)
        {
            string data = Path.Combine(Path.GetTempPath(), "roguelike-world-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(data, ProfilePath)));
            if (profile != null) File.WriteAllLines(Path.Combine(data, ProfilePath), profile);
            return new WorldRun(data, HostRun.Script(script, ("HOST_DATA_DIR", data), ("HOST_RANDOM_SEED", seed.ToString())));
        }

        /// <summary>The value the plug-in saved for the key in its profile.</summary>
        public string Saved(string key) =>
            File.ReadAllLines(Path.Combine(data, ProfilePath)).Single(l => l.StartsWith(key + "=", StringComparison.Ordinal)).Substring(key.Length + 1);
    }
}
