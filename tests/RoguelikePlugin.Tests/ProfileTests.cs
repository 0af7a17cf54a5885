using Xunit;

namespace RoguelikePlugin.Tests
{
    /// <summary>The profile the plug-in saves in the data folder and loads again.</summary>
    public class ProfileTests
    {
        private const string DeckAfterReload = "frames 3\nkey F5\nframes 12\nscreen\n";

        [Fact]
        public void AProfileSurvivesATripToTheMenuAndARestart_GunsIncluded()
        {
            string data = HostRun.DataDir();
            // With the fixed random seed the first catch at sea also finds the hookshot.
            string trip = HostRun.Script("scene game\ncatch Cod\ncatch Cod\ncatch Cod\nscene menu\nframes 3\nscene game\n" + DeckAfterReload,
                ("HOST_DATA_DIR", data));
            string restart = HostRun.Script("scene game\n" + DeckAfterReload, ("HOST_DATA_DIR", data));
            foreach (string screen in new[] { HostRun.Screens(trip)[0], HostRun.Screens(restart)[0] })
            {
                Assert.Contains("ROGUELIKE DECK • TIER 1 (3/10 FISH)", screen);
                Assert.Contains("GUNS: 1/36 [X]", screen);
            }
        }

        [Fact]
        public void TheChosenGunSurvivesATripToTheMenuAndARestart_WithTheMagazineSizeAnUnlockGives()
        {
            string data = HostRun.DataDir(("Roguelike.Profile.Host_Game.txt", "Guns=minigun,deagle\nEquippedGun=deagle\nTutorialDone=1\n"));
            HostRun.Script("scene game\nframes 5\nscene menu\nframes 3\n", ("HOST_DATA_DIR", data));
            // After the restart X takes out the deagle, not the first gun owned; a profile's gun comes empty.
            string screen = HostRun.Screens(HostRun.Script("scene game\nframes 5\nkey X\nframes 5\nscreen\n", ("HOST_DATA_DIR", data)))[0];
            Assert.Contains("DESERT EAGLE", screen);
            Assert.Contains("0 / 10", screen);
        }

        [Fact]
        public void ALoadedProfile_DropsUnknownGuns_AndStartsTheTutorialUnlessItIsDone()
        {
            string data = HostRun.DataDir(("Roguelike.Profile.Host_Game.txt", "Guns=no_such_gun,hookshot\nTutorialDone=0\n"));
            string screen = HostRun.Screens(HostRun.Script("scene game\nframes 5\nscreen\n", ("HOST_DATA_DIR", data)))[0];
            Assert.Contains("GUNS: 1/36 [X]", screen);
            Assert.Contains("TUTORIAL (1/6)", screen);
        }
    }
}
