/*
 * Static main-menu state shared by the menu methods: cached button rects, the scan throttle time,
 * a reusable corner buffer, the title-replaced flag and a cached title label of either text kind.
 */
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
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        private static RectTransform cachedDiscordRt;
        private static RectTransform cachedHostRt;
        /// <summary>
        /// Realtime seconds before which full menu scans are skipped.
        /// </summary>
        private static float nextMenuSearchTime;
        private static readonly Vector3[] bmcCorners = new Vector3[4];
        private static bool titleReplacedWithReelbound;
        private static TextMeshProUGUI cachedMainMenuTitleTmp;
        private static Text cachedMainMenuTitleText;
    }
}
