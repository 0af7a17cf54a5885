// Stand-in for the game executable and the mod loader: starts FishNet as host and the local mod site, loads the plug-in through the chainloader and runs a script of commands.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using FishNet.Managing;
using HowToFishRoguelike;
using ModSite;
using TMPro;
using UnityEngine;

namespace Host
{
    internal static class Program
    {
        private const float FrameTime = 1f / 60f;
        private static int tableCount;
        private static BetColor betColor;

        private static int Main(string[] args)
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("HOST_DATA_DIR")))
            {
                string dir = Path.Combine(Path.GetTempPath(), "host-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                Environment.SetEnvironmentVariable("HOST_DATA_DIR", dir);
            }
            Application.logMessageReceived += (text, stackTrace, type) => Console.WriteLine("[" + type + ":Unity] " + text);

            var network = new GameObject("NetworkManager");
            UnityEngine.Object.DontDestroyOnLoad(network);
            network.AddComponent<NetworkManager>().StartHost();

            // The plug-in's update check and heartbeat go to the local mod site stand-in.
            string modSite = ModSiteServer.Start(RoguelikePlugin.MOD_VERSION);
            Environment.SetEnvironmentVariable("ROGUELIKE_MODSITE_URL", modSite);
            Environment.SetEnvironmentVariable("ROGUELIKE_HEARTBEAT_URL", modSite);

            Chainloader.Initialize();
            Chainloader.LoadPlugins(Path.Combine(AppContext.BaseDirectory, "RoguelikePlugin.dll"));

            TextReader script = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            string line;
            while ((line = script.ReadLine()) != null)
            {
                int hash = line.IndexOf('#');
                string command = (hash >= 0 ? line.Substring(0, hash) : line).Trim();
                if (command.Length == 0) continue;
                Console.WriteLine("> " + command);
                try
                {
                    if (!Run(command.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))) break;
                }
                catch (Exception e)
                {
                    Console.WriteLine("  ! " + e.GetType().Name + ": " + e.Message);
                }
            }
            Application.Quit();
            return 0;
        }

        // Runs one command; false for quit.
        private static bool Run(string[] a)
        {
            switch (a[0])
            {
                case "scene" when a.Length == 2 && a[1] == "menu":
                    PlayerLoop.LoadScene("MainMenu", World.BuildMenu);
                    break;
                case "scene" when a.Length == 2 && a[1] == "game":
                    PlayerLoop.LoadScene("Game", World.BuildGame);
                    break;
                case "frames" when a.Length == 2:
                    Frames(int.Parse(a[1], CultureInfo.InvariantCulture));
                    break;
                case "wait" when a.Length == 2:
                    Frames(Math.Max(1, (int)Math.Round(float.Parse(a[1], CultureInfo.InvariantCulture) / FrameTime)));
                    break;
                case "key" when a.Length == 2:
                    InputSimulator.Press(a[1]);
                    break;
                case "hold" when a.Length == 2:
                    InputSimulator.Hold(a[1]);
                    break;
                case "release" when a.Length == 2:
                    InputSimulator.Release(a[1]);
                    break;
                case "mouse" when a.Length == 3 && (a[1] == "left" || a[1] == "right") && (a[2] == "down" || a[2] == "up"):
                    InputSimulator.MouseButton(a[1] == "left" ? 0 : 1, a[2] == "down");
                    break;
                case "click" when a.Length == 3:
                    GUIRecorder.QueueClick(float.Parse(a[1], CultureInfo.InvariantCulture), float.Parse(a[2], CultureInfo.InvariantCulture));
                    break;
                case "screen" when a.Length == 1:
                    PrintScreen();
                    break;
                case "catch" when a.Length == 2:
                    Catch(a[1]);
                    break;
                case "spawn" when a.Length == 3:
                    World.SpawnCreature(LocalPlayer(), a[1], float.Parse(a[2], CultureInfo.InvariantCulture));
                    break;
                case "hurt" when a.Length == 2:
                    Hurt(int.Parse(a[1], CultureInfo.InvariantCulture));
                    break;
                case "look" when a.Length == 3:
                    LocalPlayer().Camera.Look(Number(a[1]), Number(a[2]));
                    LocalPlayer().Camera.SetCamPosRot();
                    PrintPosition();
                    break;
                case "tp" when a.Length == 4:
                    LocalPlayer().Movement.Teleport(new Vector3(Number(a[1]), Number(a[2]), Number(a[3])), true);
                    PrintPosition();
                    break;
                case "tp" when a.Length == 2:
                    LocalPlayer().Movement.Teleport(UnityEngine.Object.FindObjectsOfType<Transform>().First(t => t.name == a[1]).position, true);
                    PrintPosition();
                    break;
                case "pos" when a.Length == 1:
                    PrintPosition();
                    break;
                case "stats" when a.Length == 1:
                    PrintStats();
                    break;
                case "scroll" when a.Length == 2:
                    InputSimulator.Scroll(Number(a[1]));
                    break;
                case "eat" when a.Length == 1:
                    Eat();
                    break;
                case "item" when a.Length == 3:
                    World.SpawnItem(LocalPlayer(), a[1], int.Parse(a[2], CultureInfo.InvariantCulture));
                    break;
                case "money" when a.Length == 2:
                    MoneyManager.AddMoney(int.Parse(a[1], CultureInfo.InvariantCulture), Player.LocalPlayer);
                    Console.WriteLine("  money " + MoneyManager.Money);
                    break;
                case "boss" when a.Length == 3:
                    Boss(a[1], float.Parse(a[2], CultureInfo.InvariantCulture));
                    break;
                case "table" when a.Length == 1:
                    OnTable(LocalPlayer().Holding.HeldItem);
                    break;
                case "chest" when a.Length == 1:
                    Chest();
                    break;
                case "bet" when a.Length == 2:
                    Bet((BetColor)Enum.Parse(typeof(BetColor), a[1], true));
                    break;
                case "spin" when a.Length == 1:
                    Spin();
                    break;
                case "remote" when (a.Length == 2 || a.Length == 3) && a[1] == "connect":
                    Remote.Connect(a.Length == 3 ? a[2] : "Remote");
                    break;
                case "remote" when a.Length >= 3 && a[1] == "send":
                    Remote.Send(a[2], a.Skip(3));
                    break;
                case "remote" when a.Length == 2 && a[1] == "recv":
                    Remote.Received();
                    break;
                case "quit" when a.Length == 1:
                    return false;
                default:
                    Console.WriteLine("? unknown command: " + string.Join(" ", a));
                    break;
            }
            return true;
        }

        private static void Frames(int n)
        {
            // Frames advance only when the script asks for them, each with a fixed step of 1/60 s.
            // The Unity player instead runs its loop on its own and measures each frame's time.
            for (int i = 0; i < n; i++) PlayerLoop.Frame(FrameTime);
        }

        private static Player LocalPlayer()
        {
            Player player = Player.LocalPlayer;
            if (player == null) throw new InvalidOperationException("no local player (load a scene with 'scene game')");
            return player;
        }

        // The fish bites the local player's rod and hangs on the line for a frame, then it is reeled in and landed.
        private static void Catch(string name)
        {
            FishingRod rod = LocalPlayer().GetComponentInChildren<FishingRod>(true);
            if (rod == null || rod.Bait == null) throw new InvalidOperationException("the local player has no fishing rod");
            World.HookFish(rod, name);
            Frames(1);
            rod.ReelIn();
            Frames(1);
        }

        private static void Hurt(int amount)
        {
            Player player = LocalPlayer();
            player.Vitals.TakeDamage(amount, player.transform.position, Vector3.zero, false);
            Console.WriteLine("  health " + player.Vitals.Health + "/" + player.Vitals.MaxHealth);
        }

        // A boss fish appears ahead; a frame later its fight has started (or not).
        private static void Boss(string name, float dist)
        {
            World.SpawnBoss(LocalPlayer(), name, dist);
            Frames(1);
            Creature boss = BossManager.Boss;
            Console.WriteLine(boss != null ? "  boss fight: " + boss.name + " hp " + boss.Hp + "/" + boss.MaxHp : "  no boss fight");
        }

        // The player lays the item in hand on the casino table.
        private static void OnTable(Item item)
        {
            if (item == null) throw new InvalidOperationException("nothing in hand");
            LocalPlayer().Holding.Drop();
            item.transform.position = World.TableSpot(tableCount++);
            Console.WriteLine("  " + item.Name + " ($" + item.TotalWorth + ") on the table");
        }

        // The plug-in's treasure chest, built by its own builder (as a raid drops it), on the casino table.
        private static void Chest()
        {
            MethodInfo build = typeof(HowToFishRoguelike.RoguelikePlugin).GetMethod("BuildPirateRupeeChest", BindingFlags.NonPublic | BindingFlags.Static);
            var chest = (GameObject)build.Invoke(null, new object[] { World.TableSpot(tableCount++) });
            chest.GetComponent<Rigidbody>().linearVelocity = Vector3.zero;
            Console.WriteLine("  " + chest.name + " on the table");
        }

        private static void Bet(BetColor color)
        {
            CasinoManager casino = CasinoManager.Instance;
            if (casino == null) throw new InvalidOperationException("no casino (load a scene with 'scene game')");
            if (CasinoManager.IsBetting) throw new InvalidOperationException("a bet is already open (use 'spin')");
            casino.Bet(color);
            if (CasinoManager.IsBetting) betColor = color;
            Console.WriteLine(CasinoManager.IsBetting ? "  bet " + color + " on " + LocalCasino.Instance.TotalWorthText : "  no bet (nothing on the table)");
        }

        // Spins the wheel on the open bet and runs frames until it stops.
        private static void Spin()
        {
            CasinoManager casino = CasinoManager.Instance;
            if (casino == null || !CasinoManager.IsBetting) throw new InvalidOperationException("no bet to spin for (use 'bet COLOR')");
            casino.Spin();
            while (casino.IsSpinning) Frames(1);
            Console.WriteLine("  roulette " + casino.LastResult + ": bet " + betColor + (casino.LastResult == betColor ? " won" : " lost") +
                "; money " + MoneyManager.Money + "; table " + LocalCasino.Instance.TotalWorthText);
        }

        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        private static float Signed(float degrees) => degrees > 180f ? degrees - 360f : degrees;

        // Where the player stands and looks (pitch positive down, yaw clockwise from +z), the camera's field of view, its health and the money.
        private static void PrintPosition()
        {
            Player player = LocalPlayer();
            Vector3 at = player.transform.position, view = player.Camera.CamTransform.eulerAngles;
            Camera cam = player.Camera.CamTransform.GetComponent<Camera>();
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "  at {0:0.00} {1:0.00} {2:0.00}  facing pitch {3:0} yaw {4:0}  fov {5:0.#}  health {6}/{7}  money {8}",
                at.x, at.y, at.z, Signed(view.x), Signed(view.y), cam != null ? cam.fieldOfView : 0f, player.Vitals.Health, player.Vitals.MaxHealth, MoneyManager.Money));
        }

        // The player's numbers that perks change, read from the game's own fields.
        private static void PrintStats()
        {
            Player player = LocalPlayer();
            FishingRod rod = player.GetComponentInChildren<FishingRod>(true);
            uint fullnessTicks = (uint)Field(player.Vitals, "_loseFullnessTickInterval");
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
                "  health {0}/{1}  fullness {2}/{3} (-1 every {4} ticks, {5:0.0} s)\n  walk {6:0.##}  sprint {7:0.##}  jump {8:0.##}\n  reel speed {9:0.##}  bite time {10:0.0} s  money {11}",
                player.Vitals.Health, player.Vitals.MaxHealth, player.Vitals.Fullness, Field(player.Vitals, "_maxFullness"), fullnessTicks, fullnessTicks / 60f,
                Field(player.Movement, "_walkSpeed"), Field(player.Movement, "_sprintSpeed"), Field(player.Movement, "_jumpForce"),
                rod != null ? Field(rod, "_holdReelSpeed") : "-", rod != null && rod.Bait != null ? rod.Bait.RandomizedCatchTime : (object)"-", MoneyManager.Money));
        }

        private static object Field(object owner, string name) =>
            owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

        // The player eats the fish in hand, or else one from the inventory, and the meal runs to its end.
        private static void Eat()
        {
            Player player = LocalPlayer();
            Creature food = player.Holding.HeldItem as Creature;
            foreach (Item item in ItemManager.Items)
                if (food == null && item is Creature c && item.Holder == player) food = c;
            if (food == null) throw new InvalidOperationException("the player has no fish or food to eat");
            string name = food.name;
            PlayerEating eating = player.GetComponent<PlayerEating>();
            eating.StartEating(food);
            for (int i = 0; i < 600 && eating.IsEating; i++) Frames(1);
            Console.WriteLine("  ate " + name + ": fullness " + player.Vitals.Fullness + ", health " + player.Vitals.Health + "/" + player.Vitals.MaxHealth);
        }

        private static void PrintScreen()
        {
            foreach (GUIDrawItem item in GUIRecorder.Items)
            {
                if (string.IsNullOrEmpty(item.Text) || item.Kind == "Texture") continue;
                Rect r = item.Rect;
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "  [{0}] {1:0},{2:0} {3:0}x{4:0}  {5}",
                    item.Kind, r.x, r.y, r.width, r.height, OneLine(item.Text)));
            }
            foreach (TMP_Text t in UnityEngine.Object.FindObjectsOfType<TMP_Text>())
                if (t.isActiveAndEnabled && !string.IsNullOrEmpty(t.text)) Console.WriteLine("  [ui] " + OneLine(t.text));
            foreach (UnityEngine.UI.Text t in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>())
                if (t.isActiveAndEnabled && !string.IsNullOrEmpty(t.text)) Console.WriteLine("  [ui] " + OneLine(t.text));
        }

        private static string OneLine(string text) => text.Replace("\r", "").Replace("\n", " / ");
    }
}
