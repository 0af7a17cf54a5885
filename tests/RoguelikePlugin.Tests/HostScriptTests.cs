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
            List<string> screens = HostRun.Screens(HostRun.Script("scene game\nframes 5\nscreen\nwait 182\nscreen\n"));
            Assert.Contains("NEXT EVENT 02:59", screens[0]);
            Assert.DoesNotContain("NEXT EVENT", screens[1]);
            Assert.Contains("TIME 03:0", screens[1]);
        }

        [Fact]
        public void DyingIsRecordedInTheDeathLog_WhichLOpens()
        {
            string screen = HostRun.Screens(HostRun.Script("scene game\nframes 5\nhurt 30\nwait 1\nhurt 200\nframes 5\nkey L\nframes 12\nscreen\n")).Single();
            Assert.Contains("DEATH LOG • 1 TOTAL DEATH(S)", screen);
            Assert.Contains("  #1", screen);
        }

        [Fact]
        public void ArmoryRollUnlocksAGun_ThatXEquips_TheMouseFires_AndRReloads()
        {
            // Buy a token ($2,500), roll it, buy two mags for every gun ($750), close, equip, fire once, reload.
            List<string> screens = HostRun.Screens(HostRun.Script("scene game\nframes 5\nmoney 3250\nkey F7\nframes 12\n" +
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
    }
}
