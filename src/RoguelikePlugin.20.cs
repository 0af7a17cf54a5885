using BepInEx;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.EventSystems;
using FishNet.Managing;
using System.Collections.Concurrent;
using DG.Tweening;

namespace HowToFishRoguelike
{
    [BepInPlugin("com.modmaker.reelbound", "How to Fish: Roguelike Mod", "0.9.52")]
    public partial class RoguelikePlugin : BaseUnityPlugin { }
}
