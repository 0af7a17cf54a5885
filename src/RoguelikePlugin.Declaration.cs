using BepInEx;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using FishNet.Managing;
using System.Collections.Concurrent;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin { }
}
