using Xunit;

namespace RoguelikePlugin.Tests
{
    /// <summary>
    /// The world events, each reached the way a player meets it: a new profile's first event is
    /// the bloom at 3:00; a profile past its first event has the meteor shower next; one past both
    /// draws an event at 10:00, and the seed decides which.
    /// </summary>
    public class WorldEventTests
    {
        private static readonly string[] PastBothFirstEvents = { "TutorialDone=1", "FirstWorldEventDone=1", "SecondWorldEventDone=1" };

        [Fact]
        public void TheBloomCountsDripCatchesReeledFromItsGlow_AndEndsAtTheThird()
        {
            // The bloom forms in open water ahead of the player, about 45 m up the z axis.
            var run = WorldRun.Start("scene game\nframes 5\nwait 182\nscreen\ntp 0 -4 40\nframes 5\n" +
                "catch Cod\nwait 2\nscreen\ncatch Cod\nwait 2\ncatch Cod\nwait 1\nscreen\n");
            Assert.Contains("BLOOM 01:5", run.Screens[0]);
            Assert.Contains("(0/3 DRIP)", run.Screens[0]);
            Assert.Contains("(1/3 DRIP)", run.Screens[1]);
            Assert.Contains("BIOLUMINESCENT BLOOM COMPLETE! (3/3", run.Screens[2]);
            Assert.Contains("NEXT EVENT", run.Screens[2]);
        }

        [Fact]
        public void AFishReeledFarFromTheBloomIsNoDripCatch()
        {
            // Reeled on the island, 21 m from the bloom's centre.
            var run = WorldRun.Start("scene game\nframes 5\nwait 182\ncatch Cod\nwait 2\nscreen\n");
            Assert.Contains("(0/3 DRIP)", run.Screens[0]);
            Assert.DoesNotContain("DRIP FISH", run.Screens[0]);
        }

        [Fact]
        public void MeteorLootAtTheCrashSiteIsTakenWithE()
        {
            var run = WorldRun.Start("scene game\nframes 5\nwait 601\nscreen\nwait 24\n" +
                "tp 1.07 1 14.5\nlook 44 180\nframes 2\nscreen\nkey E\nframes 2\nscreen\n",
                new[] { "TutorialDone=1", "FirstWorldEventDone=1", "SecondWorldEventDone=0" });
            Assert.Contains("METEOR SHOWER! IMPACT IN", run.Screens[0]);
            Assert.Contains("Void Glass ($150)  •  [E] Pick Up", run.Screens[1]);
            Assert.Contains("Void Glass ($150)  •  [F] Inspect  •  [Q] Throw", run.Screens[2]);
            Assert.DoesNotContain("[E] Pick Up", run.Screens[2]);
        }

        [Fact]
        public void TheStormsFloodIsSurvivedOnHighGround_AndWashesAwayNoLivingFish()
        {
            // A live fish swims in the sea ahead of the island, below the flood.
            var run = WorldRun.Start("scene game\nframes 5\nwait 601\nscreen\ntp 0 -10 40\nspawn Mackerel 2\ntp 0 1 24\n" +
                "wait 10\nscreen\nwait 30\nscreen\npos\ntp Mackerel\n", PastBothFirstEvents, 6);
            Assert.Contains("FLOOD IN 10s", run.Screens[0]);
            Assert.Contains("THE FLOOD HAS ARRIVED!", run.Screens[1]);
            Assert.Contains("SAFE 30s", run.Screens[1]);
            Assert.Contains("STORMY NIGHT CLEARED!", run.Screens[2]);
            Assert.Contains("health 100/100", run.Output.Split("> pos\n")[1]);
            Assert.Contains("> tp Mackerel\n  at 0.00 -9.50 42.00", run.Output);
        }

        [Fact]
        public void DamageDuringTheFloodRestartsTheStormsThirtySeconds()
        {
            var run = WorldRun.Start("scene game\nframes 5\nwait 601\nwait 20\nscreen\nhurt 5\nframes 2\nscreen\n", PastBothFirstEvents, 6);
            Assert.Contains("SAFE 20s", run.Screens[0]);
            Assert.Contains("SAFE 30s", run.Screens[1]);
        }
    }
}
