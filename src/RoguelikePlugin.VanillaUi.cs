/*
 * Picks reload sounds for each gun id from procedurally generated clips, and hides on-screen UI
 * text that shows a version string. HideVanillaGameUI scans every loaded MonoBehaviour, reads its
 * text through reflection, and shuts down matching objects. No state is shared between the two
 * methods.
 */
using System;
using System.Reflection;
using BepInEx;
using FishNet;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace HowToFishRoguelike;

public partial class RoguelikePlugin : BaseUnityPlugin
{
    private static AudioClip GetGunReloadClip(string gunId)
    {
        // Ids are compared exactly and case-sensitively, so "Minigun" would not match and would
        // get the fallback clip.
        if (gunId == "minigun") return ProceduralGunAudio.GetMinigunReloadClip();
        if (gunId == "handsome_jack") return ProceduralGunAudio.GetHandsomeJackReloadClip();
        if (gunId == "golden_deagle") return ProceduralGunAudio.GetDeagleReloadClip();
        if (gunId == "rpg") return ProceduralGunAudio.GetRpgReloadClip();
        if (gunId == "awp_sniper") return ProceduralGunAudio.GetAwpReloadClip();
        if (gunId == "handgun") return ProceduralGunAudio.GetHandgunReloadClip();
        if (gunId == "raygun") return ProceduralGunAudio.GetRaygunReloadClip();
        if (gunId == "needler") return ProceduralGunAudio.GetNeedlerReloadClip();
        // Any id not listed above, including null, gets the generic reload-start clip.
        return ProceduralGunAudio.GetReloadStartClip();
    }

    private static void HideVanillaGameUI()
    {
        // Any exception stops the whole scan silently, so objects after the failing one stay
        // visible.
        try
        {
            var mbs = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (var mb in mbs)
            {
                if (mb == null) continue;
                string typeName = mb.GetType().Name;
                // Only these exact simple type names match, so a subclass with a different name is
                // skipped.
                if (typeName == "TextMeshProUGUI" || typeName == "TMP_Text" || typeName == "Text")
                {
                    var textProp = mb.GetType().GetProperty("text", BindingFlags.Public | BindingFlags.Instance);
                    if (textProp != null)
                    {
                        string val = textProp.GetValue(mb, null) as string;
                        if (!string.IsNullOrEmpty(val))
                        {
                            // "  version 2" matches because the check trims leading space and
                            // ignores case; text that trims to exactly "1.1.3" also matches.
                            if (val.TrimStart().StartsWith("Version", StringComparison.OrdinalIgnoreCase) || val.Trim() == "1.1.3")
                            {
                                // Each step is guarded or idempotent, so repeat calls on hidden
                                // objects change nothing.
                                mb.transform.localScale = Vector3.zero;
                                if (mb.enabled) mb.enabled = false;
                                if (mb.gameObject.activeSelf) mb.gameObject.SetActive(false);
                            }
                        }
                    }
                }
            }
        }
        catch { }
    }
}
