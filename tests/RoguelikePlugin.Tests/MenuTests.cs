using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;
using Plugin = HowToFishRoguelike.RoguelikePlugin;

namespace RoguelikePlugin.Tests
{
    /// <summary>The main menu: the plug-in's overlay, its changelog and its update check.</summary>
    public class MenuTests
    {
        // The update check asks the mod site stand-in on a thread of its own: forty seconds of
        // game time give it about two seconds of real time to answer.
        private static readonly string MenuForAWhile = "scene menu\n" + string.Concat(Enumerable.Repeat("wait 1\n", 40));

        [Fact]
        public void MainMenu_ShowsTheModsOverlayAndVersion_AndItsChangelogFromTheEmbeddedFile()
        {
            List<string> screens = HostRun.Screens(HostRun.Script("scene menu\nframes 60\nscreen\nclick 1835 37\nframes 30\nscreen\n"));
            Assert.Contains("CHANGELOG", screens[0]);
            Assert.Contains("[ui] Mod Version 0.9.52", screens[0]);
            Assert.Contains("  0.9.52", screens[1]);
            Assert.Contains("Armory: unlock, upgrade and equip custom weapons with gun tokens.", screens[1]);
        }

        [Theory]
        [InlineData("0.9.60", "Update Available: v0.9.60!")]
        [InlineData("0.9.52", "Up to Date (v0.9.52)")]
        public void MainMenu_UpdateCheckReadsTheModSitesLatestVersion(string listed, string label)
        {
            string screen = HostRun.Screens(HostRun.Script(MenuForAWhile + "screen\n", ("MODSITE_LATEST_VERSION", listed))).Single();
            Assert.Contains(label, screen);
            Assert.DoesNotContain("Checking for Updates...", screen);
        }

        [Theory]
        [InlineData("0.9.6", "0.9.52", false)]   // segments compare as numbers, not as text
        [InlineData("0.9.50", "0.9.5", false)]   // the site's truncated 0.9.5 is the same release
        public void UpdateCheck_ComparesVersionsSegmentBySegment(string remote, string local, bool newer)
        {
            MethodInfo isNewer = typeof(Plugin).GetMethod("IsRemoteVersionNewer", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Equal(newer, (bool)isNewer.Invoke(null, new object[] { remote, local }));
        }
    }
}
