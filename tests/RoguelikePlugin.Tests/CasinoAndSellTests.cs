using Xunit;

namespace RoguelikePlugin.Tests
{
    /// <summary>
    /// The plug-in's treasure chest at the casino table and at the sell box.
    /// </summary>
    public class CasinoAndSellTests
    {
        [Fact]
        public void AChestOnTheCasinoTableCountsInTheBet_AndTheSpinSettlesIt()
        {
            // The seed's first two spins draw red: the red bet wins, the black one loses.
            var run = WorldRun.Start("scene game\nwait 1\nchest\nframes 5\nbet red\nspin\nframes 5\nbet red\n" +
                "chest\nframes 5\nbet black\nspin\nframes 5\nbet black\n");
            string[] lines = run.Output.Split("> bet ");
            Assert.Contains("bet Red on $500", lines[1]);
            Assert.Contains("roulette Red: bet Red won; money 1000;", lines[1]);
            Assert.Contains("no bet (nothing on the table)", lines[2]);
            Assert.Contains("bet Black on $500", lines[3]);
            Assert.Contains("roulette Red: bet Black lost; money 1000;", lines[3]);
            Assert.Contains("no bet (nothing on the table)", lines[4]);
        }

        [Fact]
        public void AChestCarriedToTheSellBoxIsSold()
        {
            // A chest saved in the world lies 2 m ahead; the player takes it up with E, stands by
            // the sell box and lets it go with Q.
            var run = WorldRun.Start("scene game\nframes 5\nwait 1\nlook 35 0\nframes 2\nscreen\nkey E\nframes 2\nscreen\n" +
                "tp 3 1 22.5\nlook -35 180\nframes 2\nkey Q\nwait 1\nscreen\npos\n",
                new[] { "TutorialDone=1", "WorldItems=C:99:0:1.3:26" });
            Assert.Contains("Pirate Rupee Chest ($500)  •  [E] Pick Up", run.Screens[0]);
            Assert.Contains("Pirate Rupee Chest ($500)  •  [F] Inspect  •  [Q] Throw", run.Screens[1]);
            Assert.Contains("SOLD PIRATE RUPEE CHEST FOR $500!", run.Screens[2]);
            Assert.Contains("money 500", run.Output.Split("> pos\n")[1]);
            Assert.Equal("", run.Saved("WorldItems"));
        }

        [Fact]
        public void EAtTheSellBoxSetsTheCarriedChestDownAndSellsIt_AndWithNothingCarriedSellsNothing()
        {
            // E at the sell box with empty hands; then the chest is taken up, and E at the box
            // sets it down beside the box, which buys it.
            const string AtTheBox = "tp 3 1 22.8\nlook 21 180\nframes 2\n";
            var run = WorldRun.Start("scene game\nframes 5\nwait 1\n" + AtTheBox + "key E\nwait 1\npos\n" +
                "tp 0 1 24\nlook -21 -180\nlook 35 0\nframes 2\nkey E\nframes 2\nlook -35 0\n" + AtTheBox + "key E\nwait 1\nscreen\npos\n",
                new[] { "TutorialDone=1", "WorldItems=C:99:0:1.3:26" });
            string[] positions = run.Output.Split("> pos\n");
            Assert.Contains("money 0\n", positions[1]);
            Assert.Contains("SOLD PIRATE RUPEE CHEST FOR $500!", run.Screens[0]);
            Assert.Contains("money 500\n", positions[2]);
        }
    }
}
