using Xunit;

namespace RoguelikePlugin.Tests
{
    /// <summary>
    /// The scuba kit, worn with X from a profile that owns it, and the dive it opens: the
    /// Leviathan's Nest, an event that comes only while someone in the lobby has the kit.
    /// </summary>
    public class DivingTests
    {
        private static readonly string[] OwnsTheKit = { "TutorialDone=1", "Guns=scuba_kit" };

        // With the kit and past the first two events, the 10:00 event of seed 4 is the nest.
        private static readonly string[] NestReady = { "TutorialDone=1", "FirstWorldEventDone=1", "SecondWorldEventDone=1", "Guns=scuba_kit" };

        [Fact]
        public void TheScubaKitsOxygenDrainsUnderWater()
        {
            var run = WorldRun.Start("scene game\nframes 5\nkey X\nframes 5\nscreen\ntp 0 -10 40\nwait 3\nscreen\n", OwnsTheKit);
            Assert.Contains("SCUBA DIVING KIT", run.Screens[0]);
            Assert.Contains("  45s", run.Screens[0]);
            Assert.Contains("  42s", run.Screens[1]);
        }

        [Fact]
        public void TheScubaKitsOxygenHoldsAboveWater()
        {
            var run = WorldRun.Start("scene game\nframes 5\nkey X\nwait 3\nscreen\n", OwnsTheKit);
            Assert.Contains("SCUBA DIVING KIT", run.Screens[0]);
            Assert.Contains("  45s", run.Screens[0]);
        }

        [Fact]
        public void ADiverCollectsTheNestsPearls_AndTheFifthClearsTheNest()
        {
            // With the kit the 10:00 event of seed 4 is the nest, 32 m ahead on the sea floor; the
            // diver is put down 2.4 m from each of its five pearls in turn.
            const string Collect = "frames 3\nkey E\nframes 3\n";
            var run = WorldRun.Start("scene game\nframes 5\nkey X\nwait 601\nscreen\ntp -13.5 -16 35\nframes 3\nscreen\nkey E\nframes 3\nscreen\n" +
                "tp 32.3 -16 64.1\n" + Collect + "tp 0 -16 76.6\n" + Collect + "tp -32.3 -16 64.1\n" + Collect + "tp 20 -16 26.1\n" + Collect + "screen\n",
                NestReady, 4);
            Assert.Contains("LEVIATHAN'S NEST 01:4", run.Screens[0]);
            Assert.Contains("Abyssal Pearl (0/5)  •  [E] Collect", run.Screens[1]);
            Assert.Contains("ABYSSAL PEARL COLLECTED! (1/5)", run.Screens[2]);
            Assert.Contains("(1/5 PEARLS)", run.Screens[2]);
            Assert.Contains("LEVIATHAN'S NEST CLEARED! +1 Gun Token (Lobby), +1 Card Pack & +$500!", run.Screens[3]);
            Assert.DoesNotContain("sank into the abyss", run.Screens[3]);
            Assert.Contains("[ui] $500\n", run.Screens[3]);
            Assert.Equal("1", run.Saved("GunTokens"));
        }

        [Fact]
        public void TheSeaLeviathansKillPaysItsBonusOnce()
        {
            // The kit put away and the knife in hand, the diver is put on the nest's boss before
            // each swing. A swing hits the boss once, however many of its parts it reaches, so
            // the fourteenth kills it.
            string swing = "tp Reelbound_SeaLeviathan\n" + WeaponTests.Click + "wait 0.55\n";
            var run = WorldRun.Start("scene game\nframes 5\nmoney 100\nkey X\nwait 601\nkey X\nframes 5\nkey 2\nframes 5\n" +
                string.Concat(System.Linq.Enumerable.Repeat(swing, 13)) + "screen\n" + swing + "screen\n", NestReady, 4);
            Assert.DoesNotContain("SLAIN", run.Screens[0]);
            Assert.Contains("SEA LEVIATHAN SLAIN! (+1 Gun Token & +$350 Bonus!)", run.Screens[1]);
            Assert.Contains("[ui] $450\n", run.Screens[1]);
            Assert.Equal("1", run.Saved("GunTokens"));
        }
    }
}
