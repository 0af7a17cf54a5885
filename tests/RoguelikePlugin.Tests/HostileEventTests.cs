using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace RoguelikePlugin.Tests
{
    /// <summary>
    /// The world events that come at the player: a fish frenzy, a seagull swarm and a pirate
    /// party, each the 10:00 event of its seed for a profile past the first two events.
    /// </summary>
    public class HostileEventTests
    {
        private static readonly string[] PastBothFirstEvents = { "TutorialDone=1", "FirstWorldEventDone=1", "SecondWorldEventDone=1" };
        private const string Swing = "mouse left down\nframes 1\nmouse left up\nframes 1\n";

        [Fact]
        public void AFrenzySpawnsFishThatChargeThePlayerOnTheShore()
        {
            var run = WorldRun.Start("scene game\nframes 5\nwait 601\nscreen\ntp 0 1 29.5\nwait 8\npos\n", PastBothFirstEvents, 2);
            Assert.Contains("FISH FRENZY 02:29 (30 LEFT)", run.Screens[0]);
            // Only frenzied fish bite for 8; the game's own bite is 10.
            int health = int.Parse(Regex.Match(run.Output.Split("> pos\n")[1], @"health (\d+)/100").Groups[1].Value);
            Assert.True(health < 100 && (100 - health) % 8 == 0, "health " + health);
        }

        [Fact]
        public void ShootingTheSwarmsRainbowGullEndsTheSwarm()
        {
            // A deagle with bullets bought at the ammo station; at 10:00 the rainbow gull circles
            // at (-13.4, 8.4, 18.5) on the frame the shot is fired, seen from the player's eyes.
            var run = WorldRun.Start("scene game\nframes 5\nkey X\nmoney 250\ntp -3.5 1 22\nlook 36 -90\nframes 3\nkey E\nframes 3\nkey R\nwait 2\n" +
                "tp 0 1 24\nlook -36 90\nwait 600\nscreen\nframes 1\nlook -21.77 -112.16\nmouse left down\nframes 1\nmouse left up\nframes 2\nscreen\n" +
                "wait 2\ntp -13.43 1 17.5\nlook 76.37 112.16\nframes 2\nkey E\nframes 2\neat\n",
                PastBothFirstEvents.Append("Guns=deagle").ToArray(), 5);
            Assert.Contains("SEAGULL SWARM 02:5", run.Screens[0]);
            Assert.Contains("RAINBOW SEAGULL SHOT! DRIP FISH DROPPED! Event Complete!", run.Screens[1]);
            Assert.Contains("NEXT EVENT", run.Screens[1]);
            // The gull's fish, a copy of a loaded fish asset, fell to the ground below it, where it is picked up.
            Assert.Contains("ate Cod(Clone)", run.Output);
        }

        [Fact]
        public void APirateCrewKilledAboardDiesAndDropsItsChest()
        {
            // At 10:00 the ship circles 58 m out with its crew on deck: the knife kills a raider
            // (33 hp) with a swing; the driver at the stern (83 hp) takes three.
            var run = WorldRun.Start("scene game\nframes 5\nkey 2\nwait 601\nscreen\ntp 58.0 -3.6 3.4\n" +
                "look 0 180\n" + Swing + "look 0 180\n" + Swing + "look 0 180\n" + Swing + Swing + "frames 5\nscreen\n",
                PastBothFirstEvents, 3);
            Assert.Contains("PIRATE PARTY! (5/5 LEFT", run.Screens[0]);
            Assert.Contains("PIRATE SHIP OBLITERATED! Pirate Party Cleared — +1 Gun Token!", run.Screens[1]);
            Assert.Equal("5", run.Saved("Kills"));
            Assert.Equal("1", run.Saved("GunTokens"));
            Assert.StartsWith("C:99:", run.Saved("WorldItems"));
        }
    }
}
