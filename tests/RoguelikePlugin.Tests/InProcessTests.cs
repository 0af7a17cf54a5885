using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using FishNet.Managing;
using HarmonyLib;
using UnityEngine;
using Xunit;
using Plugin = HowToFishRoguelike.RoguelikePlugin;

namespace RoguelikePlugin.Tests
{
    /// <summary>
    /// The plug-in loaded in this process the way the host loads it (FishNet started as host,
    /// then the chainloader), so a test can call game methods and act as a remote client.
    /// </summary>
    public class InProcessTests
    {
        private static readonly Lazy<bool> Loaded = new Lazy<bool>(() =>
        {
            var network = new GameObject("NetworkManager");
            UnityEngine.Object.DontDestroyOnLoad(network);
            network.AddComponent<NetworkManager>().StartHost();
            Chainloader.Initialize();
            Chainloader.LoadPlugins(Path.Combine(AppContext.BaseDirectory, "RoguelikePlugin.dll"));
            return true;
        });

        private static readonly object Gate = new object();

        [Fact]
        public void EveryPrefixAndPostfixIsPatchedOnAGameMethod_AndAPatchedCallReachesThePlugin()
        {
            lock (Gate)
            {
                Assert.True(Loaded.Value);
                Assert.Single(Chainloader.PluginInfos.Values, p => p.Instance is Plugin);

                var patched = Harmony.GetAllPatchedMethods()
                    .SelectMany(m => Harmony.GetPatchInfo(m).Prefixes.Concat(Harmony.GetPatchInfo(m).Postfixes))
                    .Select(p => p.PatchMethod.Name).ToHashSet();
                var patchMethods = typeof(Plugin)
                    .GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name.EndsWith("Prefix") || m.Name.EndsWith("Postfix")).Select(m => m.Name);
                Assert.All(patchMethods, name => Assert.Contains(name, patched));

                // With a mod menu open, the game's Escape closes the menu instead of pausing.
                Plugin.IsTopMenuOpen = true;
                new GameObject("Pause").AddComponent<PauseManager>().Escape();
                Assert.False(Plugin.IsTopMenuOpen);
                Assert.False(PauseManager.IsPaused);
            }
        }
    }
}
