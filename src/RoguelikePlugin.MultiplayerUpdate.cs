/*
 * Shares multiplayer state and draws remote players' gear for the roguelike plugin. Each frame in
 * a gameplay scene, the host replays its stored gear and stats to all clients whenever the
 * connected client count grows. The local player's gear is packed into a pipe-separated token
 * string and its stats into a key, and each is sent when it changes or every 3.5 seconds. Every
 * 0.35 seconds the remote gear strings are turned into a body scale and rebuilt model attachments.
 * Camera hooks are registered once for both render pipeline paths, applying a third-person offset
 * before a camera renders and restoring it afterwards.
 */
using BepInEx;
using FishNet;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Serializing;
using FishNet.Transporting;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityInput = UnityEngine.Input;


namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Prestige, death and kill counts all go into the stats key, so changing any of them
        /// triggers a stats broadcast on the next update.
        /// </summary>
        public static int PrestigeCount = 0;
        public static int DeathCount = 0;

        /// <summary>
        /// Only the Cause of the last entry of each history is sent; an empty history or a null
        /// last entry sends an empty string.
        /// </summary>
        public static readonly List<DeathRecord> DeathHistory = new List<DeathRecord>();
        public static readonly List<DeathRecord> KillHistory = new List<DeathRecord>();
        public static int KillCount = 0;



        /// <summary>
        /// HasThornsShell adds the "urchin" gear token.
        /// </summary>
        public static bool HasThornsShell = false;
        public static bool HasSteelYourHeart = false;
        /// <summary>
        /// Encoded as a "scale:N" token only while HasSteelYourHeart is set and the count is above
        /// zero.
        /// </summary>
        public static int SteelHeartStacks = 0;
        public static bool HasKatanaTransformation = false;

    

        /// <summary>
        /// Highest server client count already answered with a replay. Growth triggers a replay,
        /// and shrinking lowers it so a later rejoin triggers one again.
        /// </summary>
        private static int lastSyncedClientCount = 0;

        // Twin Titans: re-broadcast from the host to clients whenever a new client joins.

        private static float mpGearHeartbeatTimer = 0f;
        /// <summary>
        /// Counts down to the next remote visual refresh, which is reset to 0.35 seconds.
        /// </summary>
        private static float mpRemoteVisualSyncTimer = 0f;
        /// <summary>
        /// Keyed by remote player ObjectId, this holds the root object of that player's built gear
        /// models. mpRemoteGearObjIds holds the gear string the models were built from, so a
        /// rebuild happens only when that string changes.
        /// </summary>
        private static readonly Dictionary<int, GameObject> mpRemoteGearObjs = new Dictionary<int, GameObject>();
        private static readonly Dictionary<int, string> mpRemoteGearObjIds = new Dictionary<int, string>();
        /// <summary>
        /// Counts down to the next forced stats send, independent of the gear timer.
        /// </summary>
        private static float mpStatsHeartbeatTimer = 0f;

        /// <summary>
        /// Called with the local player and the frame delta; pCur may be null, in which case only
        /// the host replay and the remote visuals run.
        /// </summary>
        private static void UpdateMultiplayerSync(Player pCur, float dt)
        {
            // Runs before the early return, so hooks are registered even outside gameplay or when
            // disconnected.
            EnsureMultiplayerHooks();
            // Sync is paused while the scene-load grace timer is above 0.1.
            if (!IsInGameplayScene() || sceneLoadGraceTimer > 0.1f || !IsMultiplayerConnected()) return;

            if (InstanceFinder.IsServerStarted && InstanceFinder.ServerManager != null)
            {
                int currentClients = InstanceFinder.ServerManager.Clients.Count;
                // For example, a count going from 1 to 2 replays everything. Broadcast sends to
                // every client, so existing clients receive duplicates of state they already have.
                if (currentClients > lastSyncedClientCount)
                {
                    lastSyncedClientCount = currentClients;
                    if (LobbyTwinTitansUnlocked)
                    {
                        try
                        {
                            // Reward type 2 with key "twin_titans"; any exception is swallowed so
                            // the gear and stats replay still runs.
                            InstanceFinder.ServerManager.Broadcast(new ReelboundLobbyRewardSync { RewardType = 2, RewardKey = "twin_titans" });
                        }
                        catch
                        {
                        }
                    }
                    // Each entry is a player ObjectId and its last gear string; a broadcast that
                    // throws skips only that entry.
                    foreach (KeyValuePair<int, string> pair in mpServerGearMap)
                    {
                        try { InstanceFinder.ServerManager.Broadcast(new ReelboundGearSync { PlayerObjectId = pair.Key, GearId = pair.Value }); } catch { }
                    }
                    foreach (KeyValuePair<int, ReelboundPlayerStatsSync> sk in mpServerStatsMap)
                    {
                        try { InstanceFinder.ServerManager.Broadcast(sk.Value); } catch { }
                    }
                }
                else if (currentClients < lastSyncedClientCount)
                {
                    lastSyncedClientCount = currentClients;
                }
            }

            if (pCur != null && pCur.IsSpawned)
            {
                // A custom gun id is sent unless it is "scuba_kit"; the katana token is sent only
                // when no such gun is held and the held item is a knife melee.
                List<string> ids = new List<string>();
                if (customHotbarActive && !string.IsNullOrEmpty(EquippedCustomGunId) && EquippedCustomGunId != "scuba_kit")
                    ids.Add(EquippedCustomGunId);
                else if (HasKatanaTransformation && pCur.Holding != null && IsKnifeMelee(pCur.Holding.HeldItem))
                    ids.Add("katana");
                if (IsWearingScubaKit())
                {
                    // Scuba kit tier 3 or higher sends the flippers variant.
                    ids.Add(GetGunTier("scuba_kit") >= 3 ? "scuba_kit_flippers" : "scuba_kit");
                }
                // "has_scuba" marks ownership of the kit whether or not it is worn.
                if (UnlockedCustomGuns.Contains("scuba_kit"))
                    ids.Add("has_scuba");
                if (HasThornsShell)
                    ids.Add("urchin");
                if (HasSteelYourHeart && SteelHeartStacks > 0)
                    ids.Add("scale:" + SteelHeartStacks);

                // For example, katana, a worn tier-1 kit, ownership, the thorns shell and 12
                // stacks give "katana|scuba_kit|has_scuba|urchin|scale:12".
                string gearId = string.Join("|", ids.ToArray());
                mpGearHeartbeatTimer -= dt;
                // The 3.5-second heartbeat resends unchanged gear so that receivers that missed a
                // message catch up.
                if (gearId != mpLastSentGearId || mpGearHeartbeatTimer <= 0f)
                {
                    mpLastSentGearId = gearId;
                    mpGearHeartbeatTimer = 3.5f;
                    ReelboundGearSync gs = new ReelboundGearSync
                    {
                        PlayerObjectId = pCur.ObjectId,
                        GearId = gearId
                    };
                    try
                    {
                        // The host records its own gear in the server map so later joiners get it
                        // in the replay; a client sends to the server instead. If neither is
                        // started, nothing is sent, but the last-sent id is already updated, so
                        // the next attempt waits for the heartbeat.
                        if (InstanceFinder.IsServerStarted)
                        {
                            mpServerGearMap[pCur.ObjectId] = gearId;
                            InstanceFinder.ServerManager.Broadcast(gs);
                        }
                        else if (InstanceFinder.IsClientStarted)
                        {
                            InstanceFinder.ClientManager.Broadcast(gs);
                        }
                    }
                    catch { }
                }
                string lastKill = "";
                if (KillHistory.Count > 0 && KillHistory[KillHistory.Count - 1] != null)
                {
                    DeathRecord lkr = KillHistory[KillHistory.Count - 1];
                    lastKill = lkr.Cause ?? "";
                }
                string lastDeath = "";
                if (DeathHistory.Count > 0 && DeathHistory[DeathHistory.Count - 1] != null)
                {
                    DeathRecord ldr = DeathHistory[DeathHistory.Count - 1];
                    lastDeath = ldr.Cause ?? "";
                }
                // Players without a Steam name are shown as "Angler #" followed by their ObjectId.
                string playerName = string.IsNullOrEmpty(pCur.SteamName) ? ("Angler #" + pCur.ObjectId) : pCur.SteamName;
                // Pipe-joined, so a change to the name, any counter or either last cause makes the
                // key differ and forces a send.
                string statsKey = playerName + "|" + KillCount + "|" + DeathCount + "|" + PrestigeCount + "|" + lastKill + "|" + lastDeath;
                mpStatsHeartbeatTimer -= dt;
                if (statsKey != mpLastSentStatsKey || mpStatsHeartbeatTimer <= 0f)
                {
                    mpLastSentStatsKey = statsKey;
                    mpStatsHeartbeatTimer = 3.5f;
                    ReelboundPlayerStatsSync stats = new ReelboundPlayerStatsSync
                    {
                        PlayerObjectId = pCur.ObjectId,
                        PlayerName = playerName,
                        Kills = KillCount,
                        Deaths = DeathCount,
                        Prestige = PrestigeCount,
                        LastKill = lastKill,
                        LastDeath = lastDeath
                    };
                    // The local entry is stored directly, so the local player's stats are present
                    // without a network round trip.
                    mpRemoteStatsMap[pCur.ObjectId] = stats;
                    try
                    {
                        if (InstanceFinder.IsServerStarted)
                        {
                            mpServerStatsMap[pCur.ObjectId] = stats;
                            InstanceFinder.ServerManager.Broadcast(stats);
                        }
                        else if (InstanceFinder.IsClientStarted)
                        {
                            InstanceFinder.ClientManager.Broadcast(stats);
                        }
                    }
                    catch { }
                }
            }

            // Runs even when the local player is null or not spawned.
            mpRemoteVisualSyncTimer -= dt;
            if (mpRemoteVisualSyncTimer <= 0f)
            {
                mpRemoteVisualSyncTimer = 0.35f;
                SyncRemotePlayersGearVisuals();
            }
        }

        /// <summary>
        /// Rebuilt on every visual refresh; it holds the ObjectIds of remote players whose gear
        /// string has any scuba token.
        /// </summary>
        private static readonly HashSet<int> remotePlayersWithScuba = new HashSet<int>();

        /// <summary>
        /// Walks every Player in the scene except the local one, applying scale every pass but
        /// rebuilding attachments only when the gear string changes.
        /// </summary>
        private static void SyncRemotePlayersGearVisuals()
        {
            // An exception aborts the remaining players for this pass; they are retried at the
            // next 0.35-second refresh.
            try
            {
                // Cleared first so that players who no longer carry a scuba token drop out.
                remotePlayersWithScuba.Clear();
                Player local = Player.LocalPlayer;
                Player[] players = UnityEngine.Object.FindObjectsOfType<Player>();
                for (int i = 0; i < players.Length; i++)
                {
                    Player p = players[i];
                    if (p == null || p == local) continue;
                    int id = p.ObjectId;
                    string gearId = "";
                    // A missing entry leaves gearId null, which the next line turns into an empty
                    // string.
                    mpRemoteGearMap.TryGetValue(id, out gearId);
                    if (gearId == null) gearId = "";

                    int scaleStacks = 0;
                    if (!string.IsNullOrEmpty(gearId))
                    {
                        // This pass takes out the scale token and empty tokens. For example,
                        // "urchin|scale:12" gives 12 stacks and the gear string "urchin"; scuba
                        // tokens stay in the string.
                        string[] parts = gearId.Split('|');
                        List<string> keep = new List<string>();
                        for (int pi = 0; pi < parts.Length; pi++)
                        {
                            if (parts[pi] == "has_scuba" || parts[pi] == "scuba_kit" || parts[pi] == "scuba_kit_flippers")
                            {
                                remotePlayersWithScuba.Add(id);
                            }
                            if (parts[pi].StartsWith("scale:"))
                            {
                                // A token that fails to parse sets the stack count to 0, giving
                                // scale 1.
                                int.TryParse(parts[pi].Substring(6), out scaleStacks);
                            }
                            else if (!string.IsNullOrEmpty(parts[pi]))
                            {
                                keep.Add(parts[pi]);
                            }
                        }
                        gearId = string.Join("|", keep.ToArray());
                    }

                    // +1% size per stack, capped at 4x.
                    float targetScale = Mathf.Min(4f, 1f + Mathf.Max(0, scaleStacks) * 0.01f);
                    // With 12 stacks the scale is 1.12, and 300 or more stacks give 4. The
                    // movement root is never scaled, and Body and Legs are skipped when they are
                    // the character transform or the root.
                    Transform rootT = p.Movement != null ? p.Movement.transform : null;
                    Transform charT = (p.Other != null && p.Other.Transform != null)
                        ? p.Other.Transform
                        : (p.Transform != null && p.Transform != rootT) ? p.Transform : null;
                    if (charT != null && charT != rootT) charT.localScale = Vector3.one * targetScale;
                    if (p.Body != null && p.Body.transform != null &&
                        p.Body.transform != charT && p.Body.transform != rootT)
                        p.Body.transform.localScale = Vector3.one * targetScale;
                    if (p.Legs != null && p.Legs.transform != null &&
                        p.Legs.transform != charT && p.Legs.transform != rootT)
                        p.Legs.transform.localScale = Vector3.one * targetScale;

                    string prevId = "";
                    mpRemoteGearObjIds.TryGetValue(id, out prevId);
                    GameObject prevObj = null;
                    mpRemoteGearObjs.TryGetValue(id, out prevObj);
                    // Skips the rebuild when the string is unchanged and it is either empty or its
                    // models still exist. A destroyed root compares equal to null, so it is
                    // rebuilt.
                    if (prevId == gearId && (string.IsNullOrEmpty(gearId) || prevObj != null)) continue;

                    if (prevObj != null)
                    {
                        UnityEngine.Object.Destroy(prevObj);
                        mpRemoteGearObjs.Remove(id);
                    }
                    // Recorded before the empty check, so an empty gear string is remembered and
                    // the next pass skips it.
                    mpRemoteGearObjIds[id] = gearId;
                    if (string.IsNullOrEmpty(gearId)) continue;

                    // The anchor is the Body, then the character transform, then the movement
                    // transform, then the player's own transform.
                    Transform anchor = (p.Body != null && p.Body.transform != null)
                        ? p.Body.transform
                        : (charT != null ? charT : (p.Movement != null ? p.Movement.transform : p.transform));
                    // Parented without keeping world position and zeroed, so the offsets below are
                    // relative to the anchor.
                    GameObject root = new GameObject("Reelbound_RemoteGearRoot");
                    root.transform.SetParent(anchor, false);
                    root.transform.localPosition = Vector3.zero;
                    root.transform.localRotation = Quaternion.identity;

                    string[] ids = gearId.Split('|');
                    for (int j = 0; j < ids.Length; j++)
                    {
                        string gid = ids[j];
                        if (string.IsNullOrEmpty(gid)) continue;
                        if (gid == "has_scuba")
                        {
                            // "has_scuba" builds no model and only marks ownership.
                            remotePlayersWithScuba.Add(p.ObjectId);
                            continue;
                        }
                        if (gid == "scuba_kit" || gid == "scuba_kit_flippers")
                        {
                            // Worn scuba kit, with flippers for the flippers variant.
                            GameObject suit = CustomWeaponModels.BuildWearableScubaModel(root.transform, false, gid == "scuba_kit_flippers");
                            if (suit != null)
                            {
                                // Placed on the torso relative to the anchor; a null model is
                                // skipped.
                                suit.transform.localPosition = new Vector3(0f, 1.48f, -0.04f);
                                suit.transform.localRotation = Quaternion.identity;
                            }
                            continue;
                        }
                        if (gid == "urchin")
                        {
                            GameObject thornRig = BuildWearableUrchinModel(root.transform);
                            if (thornRig != null)
                            {
                                thornRig.transform.localPosition = new Vector3(0f, 1.05f, 0f);
                                thornRig.transform.localRotation = Quaternion.identity;
                            }
                            continue;
                        }
                        if (gid == "katana")
                        {
                            GameObject kat = CustomWeaponModels.BuildFirstPersonKatanaRig(root.transform);
                            if (kat != null)
                            {
                                kat.transform.localPosition = new Vector3(0.32f, 1.18f, 0.45f);
                                kat.transform.localRotation = Quaternion.Euler(22f, -15f, 0f);
                                kat.transform.localScale = Vector3.one * 0.85f;
                            }
                            continue;
                        }
                        // Any other token is treated as a custom weapon id. A null rig leaves the
                        // root empty, but it is still stored.
                        CustomWeaponRig wRig = CustomWeaponModels.BuildModel(gid, null, root.transform);
                        if (wRig != null && wRig.Root != null)
                        {
                            wRig.Root.transform.localPosition = new Vector3(0.28f, 1.26f, 0.42f);
                            wRig.Root.transform.localRotation = Quaternion.identity;
                            wRig.Root.transform.localScale = Vector3.one * 0.95f;
                        }
                    }
                    // Stored even when empty, so an unchanged string is not rebuilt on the next
                    // pass.
                    mpRemoteGearObjs[id] = root;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Set before subscribing, so a failed subscription is not retried.
        /// </summary>
        private static bool tpHooksRegistered = false;
        /// <summary>
        /// Gameplay sync is skipped while this is above 0.1.
        /// </summary>
        private static float sceneLoadGraceTimer = 0f;

        /// <summary>
        /// Subscribes to both the built-in and the scriptable pipeline events, so whichever
        /// pipeline is active drives the same apply and restore pair for each camera.
        /// </summary>
        private static void EnsureThirdPersonCameraHooks()
        {
            if (tpHooksRegistered) return;
            tpHooksRegistered = true;
            try
            {
                Camera.onPreCull += OnThirdPersonPreCull;
                Camera.onPostRender += OnThirdPersonPostRender;

                // Camera.onPreCull / onPostRender only fire in the built-in render pipeline;
                // scriptable pipelines raise these events instead.
                UnityEngine.Rendering.RenderPipelineManager.beginCameraRendering += OnThirdPersonBeginURP;
                UnityEngine.Rendering.RenderPipelineManager.endCameraRendering += OnThirdPersonEndURP;
            }
            catch
            {
            }
        }

        /// <summary>
        /// On the scriptable pipeline, applies the offset for that camera before it renders.
        /// </summary>
        private static void OnThirdPersonBeginURP(UnityEngine.Rendering.ScriptableRenderContext ctx, Camera cam)
        {
            ApplyThirdPersonCameraOffset(cam);
        }

        /// <summary>
        /// Undoes the offset after that camera finishes, pairing with the begin handler.
        /// </summary>
        private static void OnThirdPersonEndURP(UnityEngine.Rendering.ScriptableRenderContext ctx, Camera cam)
        {
            RestoreThirdPersonCameraOffset(cam);
        }

        /// <summary>
        /// On the built-in pipeline, applies the offset before culling.
        /// </summary>
        private static void OnThirdPersonPreCull(Camera cam)
        {
            ApplyThirdPersonCameraOffset(cam);
        }

        /// <summary>
        /// Restores the camera after rendering, so each camera's pose stays unchanged outside its
        /// own render.
        /// </summary>
        private static void OnThirdPersonPostRender(Camera cam)
        {
            RestoreThirdPersonCameraOffset(cam);
        }
    }
}
