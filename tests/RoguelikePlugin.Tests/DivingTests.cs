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
        public void ADiverCollectsAPearlInTheLeviathansNest()
        {
            // With the kit the 10:00 event of seed 4 is the nest, 32 m ahead on the sea floor;
            // one of its pearls lies 2.4 m from the diver put down beside it.
            var run = WorldRun.Start("scene game\nframes 5\nkey X\nwait 601\nscreen\ntp -13.5 -16 35\nframes 3\nscreen\nkey E\nframes 3\nscreen\n",
                new[] { "TutorialDone=1", "FirstWorldEventDone=1", "SecondWorldEventDone=1", "Guns=scuba_kit" }, 4);
            Assert.Contains("LEVIATHAN'S NEST 01:4", run.Screens[0]);
            Assert.Contains("Abyssal Pearl (0/5)  •  [E] Collect", run.Screens[1]);
            Assert.Contains("ABYSSAL PEARL COLLECTED! (1/5)", run.Screens[2]);
            Assert.Contains("(1/5 PEARLS)", run.Screens[2]);
        }
    }
}
