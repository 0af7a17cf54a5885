using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using HarmonyLib;
using HowToFishRoguelike;
using UnityEngine;
using Xunit;

namespace RoguelikePlugin.Tests
{
    /// <summary>
    /// The plug-in loaded in this process the way the host loads it: through the chainloader.
    /// </summary>
    public class StartTests
    {
        private static readonly Lazy<bool> Loaded = new Lazy<bool>(() =>
        {
            Chainloader.Initialize();
            Chainloader.LoadPlugins(Path.Combine(AppContext.BaseDirectory, "RoguelikePlugin.dll"));
            return true;
        });

        [Fact]
        public void EveryPrefixAndPostfixIsPatchedOnAGameMethod_AndAPatchedCallReachesThePlugin()
        {
            Assert.True(Loaded.Value);
            Assert.Single(Chainloader.PluginInfos.Values, p => p.Instance is HowToFishRoguelike.RoguelikePlugin);

            var patched = Harmony.GetAllPatchedMethods()
                .SelectMany(m => Harmony.GetPatchInfo(m).Prefixes.Concat(Harmony.GetPatchInfo(m).Postfixes))
                .Select(p => p.PatchMethod.Name).ToHashSet();
            var patchMethods = typeof(HowToFishRoguelike.RoguelikePlugin)
                .GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(m => m.Name.EndsWith("Prefix") || m.Name.EndsWith("Postfix")).Select(m => m.Name);
            Assert.All(patchMethods, name => Assert.Contains(name, patched));

            // With a mod menu open, the game's Escape closes the menu instead of pausing.
            HowToFishRoguelike.RoguelikePlugin.IsTopMenuOpen = true;
            new GameObject("Pause").AddComponent<PauseManager>().Escape();
            Assert.False(HowToFishRoguelike.RoguelikePlugin.IsTopMenuOpen);
            Assert.False(PauseManager.IsPaused);
        }
    }
}
