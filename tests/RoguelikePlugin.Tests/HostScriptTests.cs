using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace RoguelikePlugin.Tests
{
    /// <summary>
    /// The jobs, run from the README's start command: the host loads the plug-in through the
    /// chainloader and plays a script against it.
    /// </summary>
    public class HostScriptTests
    {
        private const string TenCatches = "scene game\n" +
            "catch Cod\ncatch Cod\ncatch Cod\ncatch Cod\ncatch Cod\ncatch Cod\ncatch Cod\ncatch Cod\ncatch Cod\ncatch Cod\n";

        // What each "screen" command printed, in order.
        private static List<string> Screens(string output)
        {
            var screens = new List<string>();
            foreach (string part in output.Split("> screen\n").Skip(1))
            {
                int next = part.IndexOf("\n> ", StringComparison.Ordinal);
                screens.Add(next >= 0 ? part.Substring(0, next) : part);
            }
            return screens;
        }

        [Fact]
        public void MainMenu_ShowsTheModsOverlayAndVersion_AndItsChangelogFromTheEmbeddedFile()
        {
            List<string> screens = Screens(HostRun.Script("scene menu\nframes 60\nscreen\nclick 1835 37\nframes 30\nscreen\n"));
            Assert.Contains("CHANGELOG", screens[0]);
            Assert.Contains("[ui] Mod Version 0.9.52", screens[0]);
            Assert.Contains("  0.9.52", screens[1]);
            Assert.Contains("Armory: unlock, upgrade and equip custom weapons with gun tokens.", screens[1]);
        }

        [Fact]
        public void TenCatchesThenF5_OpensTheDraft_AndClicksRevealThenSelectACard()
        {
            string output = HostRun.Script(TenCatches +
                "key F5\nframes 10\nscreen\n" +
                "click 600 400\nframes 40\nscreen\n" +
                "click 600 400\nframes 10\nscreen\n");
            List<string> screens = Screens(output);
            Assert.Contains("Tier 1 Progress: 10/10", output);
            Assert.Contains("TIER 2 DRAFT • 1 PERK POINT(S) BANKED", screens[0]);
            Assert.Equal(6, screens[0].Split('\n').Count(l => l.EndsWith("  CLICK TO REVEAL")));
            Assert.Contains("SELECT PERK [F1]", screens[1]);
            Assert.Equal(4, screens[1].Split('\n').Count(l => l.EndsWith("  CLICK TO REVEAL")));
            Assert.Contains("Selected Perk:", output);
            Assert.Contains("BUFFS (1) [F6]", screens[2]);
        }

        [Fact]
        public void PatchTestFile_RunsTheSelfTestAndWritesItsFourPassLines()
        {
            string file = Path.GetTempFileName();
            HostRun.Script("scene game\nwait 9\n", ("PATCH_TEST_FILE", file));
            Assert.Equal(new[] { "pass mod-loaded", "pass card-draft-opened", "pass card-selected-buff-applied", "pass three-fish-reopen-draft" },
                File.ReadAllLines(file));
        }

        [Fact]
        public void AWorldEventStartsWhenTheEventTimerRunsOut()
        {
            List<string> screens = Screens(HostRun.Script("scene game\nframes 5\nscreen\nwait 182\nscreen\n"));
            Assert.Contains("NEXT EVENT 02:59", screens[0]);
            Assert.DoesNotContain("NEXT EVENT", screens[1]);
            Assert.Contains("TIME 03:0", screens[1]);
        }

        [Fact]
        public void DyingIsRecordedInTheDeathLog_WhichLOpens()
        {
            string screen = Screens(HostRun.Script("scene game\nframes 5\nhurt 30\nwait 1\nhurt 200\nframes 5\nkey L\nframes 12\nscreen\n")).Single();
            Assert.Contains("DEATH LOG • 1 TOTAL DEATH(S)", screen);
            Assert.Contains("  #1", screen);
        }

        [Fact]
        public void ArmoryRollUnlocksAGun_ThatXEquips_TheMouseFires_AndRReloads()
        {
            // Buy a token ($2,500), roll it, buy two mags for every gun ($750), close, equip, fire once, reload.
            List<string> screens = Screens(HostRun.Script("scene game\nframes 5\nmoney 3250\nkey F7\nframes 12\n" +
                "click 959 625\nframes 3\nclick 647 625\nwait 2\nclick 1271 625\nframes 3\nkey F7\nframes 12\n" +
                "key X\nframes 5\nmouse left down\nframes 1\nmouse left up\nframes 30\nscreen\n" +
                "key R\nwait 2\nscreen\n"));
            Assert.Contains("GUNS: 1/36 [X]", screens[0]);
            string ammo = screens[0].Split('\n').First(l => l.Contains(" / ") && !l.Contains("FISH")).Trim();
            int[] counts = ammo.Substring(ammo.LastIndexOf("  ", StringComparison.Ordinal) + 2).Split(" / ").Select(int.Parse).ToArray();
            Assert.Equal(counts[1] - 1, counts[0]);
            Assert.Contains("MAGS: 2 | [R]", screens[0]);
            Assert.Contains("  " + counts[1] + " / " + counts[1], screens[1]);
            Assert.Contains("MAGS: 1 | RMB ADS", screens[1]);
        }

        [Fact]
        public void CaughtFishOutlastLeavingTheWorld_AndTheHudKeysActAsTheirButtons()
        {
            List<string> screens = Screens(HostRun.Script("scene game\ncatch Cod\ncatch Cod\ncatch Cod\nscene menu\nframes 3\nscene game\nframes 3\n" +
                "key F5\nframes 12\nscreen\nkey Escape\nframes 12\nscreen\n" +
                "key F9\nkey F11\nframes 12\nscreen\nkey P\nframes 2\nscreen\nkey P\nframes 2\nscreen\nwait 4\nscreen\n"));
            Assert.Contains("ROGUELIKE DECK • TIER 1 (3/10 FISH)", screens[0]);
            Assert.DoesNotContain("ROGUELIKE DECK", screens[1]);
            // The developer keys do nothing for a player's account.
            Assert.Contains("3/10 FISH", screens[2]);
            Assert.DoesNotContain("SANDBOX", screens[2]);
            Assert.Contains("TIME FROZEN — PRESS [P] TO RESUME", screens[3]);
            Assert.Contains("TIME RESUMED!", screens[4]);
            Assert.DoesNotContain("TIME FROZEN", screens[4]);
            Assert.DoesNotContain("TIME RESUMED!", screens[5]);
        }
    }
}
