using BepInEx;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using FishNet;
using HarmonyLib;
using UnityEngine.SceneManagement;

namespace HowToFishRoguelike
{
    [BepInPlugin("com.modmaker.reelbound", "How to Fish: Roguelike Mod", "0.9.52")]
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        private static bool stormHasSavedEnv;
        private static RectTransform cachedDiscordRt;
        private static RectTransform cachedHostRt;
        /// <summary>
        /// Real-time seconds before which menu searches are skipped; 0 allows the first search
        /// immediately.
        /// </summary>
        private static float nextMenuSearchTime;
        /// <summary>
        /// Reused corner buffer for GetWorldCorners, so GetUiScreenRect allocates nothing per call.
        /// </summary>
        private static readonly Vector3[] bmcCorners = new Vector3[4];
        private static GameObject titlePirateShip;
        private static Transform titleBoatTr;
        private static bool titleHasBoatPos;
        private static GameObject titleHeroComet;
        private static readonly List<GameObject> titleComets = new List<GameObject>();
        private static bool titleDioramaLogged;
        private static bool titleReplacedWithReelbound;
        private static TextMeshProUGUI cachedMainMenuTitleTmp;
        private static Text cachedMainMenuTitleText;
        private static TextMeshProUGUI cachedMainMenuVersionTmp;
        private static bool titleEnvApplied;
    }
}
