using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;

namespace RoguelikePlugin.Tests
{
    /// <summary>
    /// The custom weapons: guns, melee weapons and tools, the shop's bullet and sharpening
    /// stations, and the rules the weapons keep (aiming, heat, the Master Sword's beam).
    /// </summary>
    public class WeaponTests
    {
        /// <summary>One left click, pressed and released.</summary>
        internal const string Click = "mouse left down\nframes 1\nmouse left up\n";

        /// <summary>The armory's BUY AMMO ($750): two reserve mags for every gun owned (a gun from a profile starts empty).</summary>
        internal const string BuyAmmo = "money 750\nkey F7\nframes 12\nclick 1271 625\nframes 3\nkey F7\nframes 12\n";

        /// <summary>HOST_DATA_DIR for a fresh data folder whose saved profile, tutorial done, has these lines.</summary>
        internal static (string, string) Profile(string lines) =>
            ("HOST_DATA_DIR", HostRun.DataDir(("Roguelike.Profile.Host_Game.txt", "TutorialDone=1\n" + lines)));

        /// <summary>The texts of one screen: a drawn label's text alone, a UI text as "[ui] TEXT".</summary>
        internal static string[] Texts(string screen) => screen.Split('\n').Select(l => l.Trim())
            .Select(l => l.StartsWith("[ui] ") || !l.StartsWith("[") ? l : l.Substring(l.IndexOf("  ") + 2)).ToArray();

        /// <summary>Where each "pos" command found the player: x, y, z.</summary>
        private static List<float[]> Positions(string output) =>
            output.Split("> pos\n").Skip(1).Select(p => p.Substring(p.IndexOf("at ") + 3).Split(' ').Take(3)
                .Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToList();

        [Fact]
        public void XEquipsAMeleeWeaponThatHits_CsWheelEquipsAGun_AShotDamagesACreature_AndRReloads()
        {
            // Guns[0], the keyblade, is what X takes out; the wheel's bottom sector is the golden deagle.
            // A hit shows as the HUD's damage number ("[ui] 60").
            List<string> screens = HostRun.Screens(HostRun.Script("scene game\nframes 5\n" + BuyAmmo +
                "key X\nframes 5\nspawn Shark 1.5\nlook 30 0\n" + Click + "frames 3\nscreen\n" +
                "key C\nframes 30\nclick 960 666\nframes 3\nscreen\n" +
                "key R\nwait 2\nspawn Shark 6\nlook -20 0\n" + Click + "frames 3\nscreen\nkey R\nwait 2\nscreen\n",
                Profile("Guns=keyblade,golden_deagle\n")));
            Assert.Contains("KEYBLADE", screens[0]);
            Assert.Contains("[ui] 60", Texts(screens[0]));
            Assert.Contains("Equipped: Golden Deagle", screens[1]);
            Assert.Contains("MAGS: 2 | [R]", screens[1]);
            // The first R filled the clip from a mag; the shot took one round and 24 off a shark.
            Assert.Contains("6 / 7", screens[2]);
            Assert.Contains("MAGS: 1 | [R]", screens[2]);
            Assert.Contains("[ui] 24", Texts(screens[2]));
            Assert.Contains("7 / 7", screens[3]);
            Assert.Contains("MAGS: 0", screens[3]);
        }

        [Fact]
        public void RightMouseAimsTheSniperScope_OnlyFromTierThree_AndTStepsItsZoom()
        {
            const string aim = "scene game\nframes 5\nkey X\nframes 10\nmouse right down\nframes 40\nscreen\npos\nkey T\nframes 2\nscreen\npos\nmouse right up\nwait 0.5\npos\n";
            string tier1 = HostRun.Screens(HostRun.Script(aim, Profile("Guns=awp_sniper\n")))[0];
            string output = HostRun.Script(aim, Profile("Guns=awp_sniper\nUpgrades=awp_sniper:3\n"));
            List<string> tier3 = HostRun.Screens(output);
            Assert.DoesNotContain("[T] ZOOM", tier1);
            // The scope opens at 2x and T steps it to 4x; the camera's 60° view narrows by the zoom
            // and is back when the scope closes.
            Assert.Contains("2x  [T] ZOOM", tier3[0]);
            Assert.Contains("4x  [T] ZOOM", tier3[1]);
            Assert.Equal(new[] { "30", "15", "60" }, output.Split("> pos\n").Skip(1).Select(p => p.Split("  fov ")[1].Split(' ')[0]));
        }

        [Fact]
        public void HeldFireOverheatsTheMinigunAtFortyShots_AndItCoolsWhenIdle()
        {
            List<string> screens = HostRun.Screens(HostRun.Script("scene game\nframes 5\n" + BuyAmmo +
                "key X\nframes 5\nkey R\nwait 2\nmouse left down\nwait 3\nscreen\nmouse left up\nwait 3\nscreen\n",
                Profile("Guns=minigun\n")));
            Assert.Contains("OVERHEATED (", screens[0]);
            Assert.Contains("160 / 200", screens[0]);
            Assert.DoesNotContain("OVERHEATED", screens[1]);
        }

        [Fact]
        public void TheMasterSwordsBeamFlies_OnlyAtFullHealth()
        {
            List<string> screens = HostRun.Screens(HostRun.Script("scene game\nframes 5\nkey X\nframes 5\nspawn Shark 6\nlook 10 0\n" +
                Click + "wait 1\nscreen\nwait 2\nhurt 10\n" + Click + "wait 1\nscreen\n", Profile("Guns=master_sword\n")));
            // The shark stands beyond the swing's reach: only the beam hits it.
            Assert.Contains("[ui] 78", Texts(screens[0]));
            Assert.Contains("MASTER SWORD: Sword Beam requires Full HP!", screens[1]);
            Assert.DoesNotContain(Texts(screens[1]), l => l.StartsWith("[ui] ") && int.TryParse(l.Substring(5), out _));
        }

        [Fact]
        public void TheBulletAndSharpeningStationsUpgradeTheHeldWeapon_AndRefuseWithTooLittleMoney()
        {
            // Between the two stations: the bullets ahead (-5, 1.5, 22), the whetstone behind (-5, 1.5, 18).
            List<string> screens = HostRun.Screens(HostRun.Script("scene game\nframes 5\nmoney 250\nkey X\nframes 5\n" +
                "tp -5 1 20\nlook 29 0\nkey E\nframes 3\nscreen\nkey E\nframes 3\nscreen\n" +
                "key R\nwait 2\nlook -14 -90\nspawn Shark 4\n" + Click + "frames 3\nscreen\n" +
                "scroll -1\nframes 10\nlook 14 -90\nkey E\nframes 3\nscreen\nmoney 250\nkey E\nframes 3\nscreen\n" +
                "wait 2\nlook -14 90\nspawn Shark 1.5\n" + Click + "frames 3\nscreen\n",
                Profile("Guns=deagle,keyblade\n")));
            Assert.Contains("BULLETS UPGRADED! Desert Eagle Bullet Lv.1 (+25% DMG, +2 Mags)!", screens[0]);
            Assert.Contains("[ui] Upgrade Bullets (Desert Eagle) / $500", Texts(screens[0]));
            Assert.Contains("Need $500 to upgrade Desert Eagle bullets!", screens[1]);
            // Level 1: 24 + 25%, counted once.
            Assert.Contains("[ui] 30", Texts(screens[2]));
            Assert.Contains("Need $250 to sharpen Keyblade!", screens[3]);
            Assert.Contains("WEAPON SHARPENED! Keyblade Lv.1 (+25% DMG)!", screens[4]);
            Assert.Contains("[ui] Sharpen (Keyblade) / $500", Texts(screens[4]));
            Assert.Contains("[ui] 75", Texts(screens[5]));
        }

        [Fact]
        public void TheStationsStopAtLevelFive_AndTakeNoMoney()
        {
            string output = HostRun.Script("scene game\nframes 5\nmoney 5000\nkey X\nframes 5\ntp -5 1 20\nlook 29 0\nkey E\nframes 3\nscreen\n" +
                "scroll -1\nframes 10\nlook 0 180\nkey E\nframes 3\nscreen\npos\n", Profile("Guns=deagle,keyblade\nBullets=deagle:5,keyblade:5\n"));
            List<string> screens = HostRun.Screens(output);
            Assert.Contains("CUSTOM BULLETS MAXED (Lv.5)!", screens[0]);
            Assert.Contains("KEYBLADE SHARPNESS MAXED (Lv.5)!", screens[1]);
            Assert.Contains("money 5000\n", output.Split("> pos\n")[1]);
        }

        [Fact]
        public void TheHookshotPulls_ThePortalGunsPortalsCarryThePlayer_AndThePickaxeBuildsABlockThatCrumbles()
        {
            // The pickaxe (tier 3) builds on the ground ahead; dropped on it, the player stands on its
            // top until it crumbles 4 s later. Then the hookshot, then a blue portal ahead and an
            // orange one behind: stepping into the blue one puts the player out by the orange one.
            List<float[]> pos = Positions(HostRun.Script("scene game\nframes 5\nkey X\nframes 5\n" +
                "tp -10 1 20\nlook 45 0\nmouse right down\nframes 1\nmouse right up\nframes 3\ntp -10 3 21.6\nwait 1\npos\nwait 4\npos\n" +
                "scroll -1\nframes 10\ntp 0 1 24\nlook -25 0\n" + Click + "wait 2\npos\n" +
                "scroll -1\nframes 10\ntp 0 1 24\n" + Click + "frames 3\nlook 0 180\nmouse right down\nframes 1\nmouse right up\nframes 3\n" +
                "tp 0 1 28.4\nframes 3\npos\n",
                Profile("Guns=diamond_pickaxe,hookshot,portal_gun\nUpgrades=diamond_pickaxe:3\n")));
            Assert.Equal(2.5f, pos[0][1]);
            Assert.Equal(1f, pos[1][1]);
            Assert.True(pos[2][2] > 27f, "hookshot pulled the player to z " + pos[2][2]);
            Assert.True(pos[3][2] < 20f, "the blue portal put the player out at z " + pos[3][2]);
        }
    }
}
