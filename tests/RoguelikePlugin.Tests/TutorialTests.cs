/*
 * Plays a fresh profile through its tutorial by pressing the keys for each step, captures one
 * screen per step, and checks the award and the chat line for the drafted card. It then restarts
 * on the same data directory to check that the tutorial does not return.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace RoguelikePlugin.Tests
{
    /// <summary>The six-step tutorial of a fresh profile, and the card pack it awards.</summary>
    public class TutorialTests
    {
        // The chat colour of each rarity tag.
        private static readonly Dictionary<string, string> RarityColor = new Dictionary<string, string>
        {
            ["COMMON"] = "#B8C2D1", ["UNCOMMON"] = "#3DD66B", ["RARE"] = "#2EADFA", ["EPIC"] = "#C761FA", ["LEGENDARY"] = "#FFC729"
        };

        [Fact]
        public void TheTutorialEndsAfterItsSixSteps_ItsCardPacksDraftIsAnnouncedInChat_AndARestartShowsItNoMore()
        {
            // Both runs share this directory, so the restart loads whatever the first run saved.
            string data = HostRun.DataDir();
            string output = HostRun.Script("scene game\nframes 5\nscreen\n" +
                "key F5\nframes 30\nkey F5\nframes 30\nscreen\n" +
                "key F7\nframes 30\nkey F7\nframes 30\nscreen\n" +
                "key X\nframes 30\nscreen\n" +
                "wait 5\nscreen\n" +
                "key K\nframes 30\nkey K\nframes 30\nscreen\n" +
                "key F6\nframes 30\nkey F6\nframes 30\nscreen\n" +
                "key F5\nframes 10\nclick 600 400\nframes 40\nclick 600 400\nframes 10\nscreen\n", ("HOST_DATA_DIR", data));
            List<string> screens = HostRun.Screens(output);
            // screens[0] to screens[5] must show steps 1/6 to 6/6 in order; screens[6] is the
            // screen after the last step.
            for (int step = 1; step <= 6; step++) Assert.Contains("TUTORIAL (" + step + "/6)", screens[step - 1]);
            Assert.Contains("TUTORIAL COMPLETE! +1 Card Pack Awarded", screens[6]);
            // For example, "Selected Perk: Copper Sinker (COMMON)!" gives group 1 "Copper Sinker"
            // and group 2 "COMMON", and the rarity then selects the colour the chat line must use.
            Match pick = Regex.Match(output, @"Selected Perk: (.+) \(([A-Z]+)\)!");
            string rarity = pick.Groups[2].Value;
            Assert.Contains("[ui] Player drafted <color=" + RarityColor[rarity] + ">[" + rarity + "]</color> " + pick.Groups[1].Value + "!", screens[7]);

            string restart = HostRun.Screens(HostRun.Script("scene game\nframes 5\nscreen\n", ("HOST_DATA_DIR", data)))[0];
            Assert.DoesNotContain("TUTORIAL", restart);
        }
    }
}
