/*
 * Applies and relays lobby-wide multiplayer state over FishNet broadcasts: world events, lobby
 * rewards and card visual effects. Each Broadcast* method builds a message and sends it. A host
 * sends straight to all clients, and a pure client sends to the server, whose OnServer* handlers
 * re-broadcast it to every client. The OnClient* handlers then decode the message's type code and
 * packed integer fields and replay the effect locally. While a world event is being replayed,
 * mpApplyingRemoteEvent is held true, so a trigger method that broadcasts its own start does not
 * echo the event back.
 */
using BepInEx;
using UnityEngine;
using UnityEngine.UI;
using FishNet;
using FishNet.Object;
using FishNet.Managing;
using FishNet.Connection;
using FishNet.Transporting;
using FishNet.Broadcast;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.Rendering;
using UnityEngine.AI;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {


        /// <summary>
        /// Set on any peer by a type 2 reward message or by BroadcastLobbyTwinTitansUnlock; nothing
        /// in this part of the class ever resets it to false.
        /// </summary>
        public static bool LobbyTwinTitansUnlocked = false;
        /// <summary>
        /// True only inside OnClientWorldEventSync. BroadcastWorldEventState returns early while it
        /// is set, which stops locally replayed events from being sent again.
        /// </summary>
        private static bool mpApplyingRemoteEvent = false;
        /// <summary>
        /// Checked at the start of OnClientWorldEventSync, because the Trigger* calls there are
        /// instance methods reached through this reference.
        /// </summary>
        private static RoguelikePlugin mpInstance = null;


        private static GameObject leviathanBossRoot = null;


        /// <summary>
        /// Dispatches on msg.EventType. PosX/PosY/PosZ carry a world position, and SharedCount
        /// carries a count or a bit-packed payload whose layout depends on the type. Some types run
        /// only when IsMultiplayerClientOnly() is true, which leaves the host's own state
        /// untouched. Others drop messages whose sender matches the local player's ObjectId,
        /// because a host also receives its own broadcasts.
        /// </summary>
        private static void OnClientWorldEventSync(ReelboundWorldEventSync msg, Channel ch)
        {
            // Returns before the flag is set, so an early exit cannot leave mpApplyingRemoteEvent
            // stuck at true.
            if (mpInstance == null) return;

            // Any broadcast fired by the methods called below is suppressed until the finally
            // block clears this flag.
            mpApplyingRemoteEvent = true;
            try
            {
                // Type 0 ends the current world event. On pure clients only, the event state is
                // torn down; the cobble preview cleanup below runs on every peer.
                if (msg.EventType == 0)
                {
                    if (IsMultiplayerClientOnly())
                    {
                        // Read before EndWorldEvent runs, so the storm message reflects whether a
                        // storm was active before the event ended.
                        bool wasStormy = isStormyNightActive;
                        EndWorldEvent();
                        if (wasStormy)
                        {
                            ShowNotification("STORMY NIGHT CLEARED! The storm clears and the sea calms.");
                        }
                    }
                    // Drops the placement preview and sets the timer to -1 so that no pending
                    // placement carries over once the event has ended.
                    if (cobblePreviewObj != null)
                    {
                        UnityEngine.Object.Destroy(cobblePreviewObj);
                        cobblePreviewObj = null;
                    }
                    cobblePlaceTimer = -1f;
                }
                else if (msg.EventType == 1)
                {
                    if (IsMultiplayerClientOnly())
                    {
                        // The sender's position is set only for the duration of the trigger call
                        // and is cleared straight after. A later local trigger therefore never
                        // sees a stale remote position.
                        mpSyncedEventPos = new Vector3(msg.PosX, msg.PosY, msg.PosZ);
                        mpInstance.TriggerBioluminescentBloom();
                        mpSyncedEventPos = null;
                    }
                }
                else if (msg.EventType == 2)
                {
                    if (IsMultiplayerClientOnly())
                    {
                        mpSyncedEventPos = new Vector3(msg.PosX, msg.PosY, msg.PosZ);
                        // The count is reset to 0 after the call, in the same way the position is
                        // reset to null.
                        mpSyncedEventSharedCount = msg.SharedCount;
                        mpInstance.TriggerSeagullSwarm();
                        mpSyncedEventPos = null;
                        mpSyncedEventSharedCount = 0;
                    }
                }
                else if (msg.EventType == 3)
                {
                    if (IsMultiplayerClientOnly())
                    {
                        mpSyncedEventPos = new Vector3(msg.PosX, msg.PosY, msg.PosZ);
                        mpInstance.TriggerFishFrenzy();
                        mpSyncedEventPos = null;
                    }
                }
                else if (msg.EventType == 4)
                {
                    if (IsMultiplayerClientOnly())
                    {
                        mpInstance.TriggerStormyNight();
                    }
                }
                else if (msg.EventType == 6)
                {
                    if (IsMultiplayerClientOnly())
                    {
                        mpSyncedEventPos = new Vector3(msg.PosX, msg.PosY, msg.PosZ);
                        mpInstance.TriggerPirateParty();
                        mpSyncedEventPos = null;
                    }
                }
                else if (msg.EventType == 7)
                {
                    // Type 7 is applied on every peer, host included, and passes the shared value
                    // through unchanged.
                    SyncRemotePirateKill(msg.SharedCount);
                }
                else if (msg.EventType == 8)
                {
                    if (IsMultiplayerClientOnly())
                    {
                        mpSyncedEventPos = new Vector3(msg.PosX, msg.PosY, msg.PosZ);
                        // SharedCount carries a lifetime in hundredths of a second. For example,
                        // 1850 gives 18.5 seconds; zero or a negative value falls back to 18.
                        float lifetime = (msg.SharedCount > 0) ? (msg.SharedCount / 100f) : 18f;
                        mpInstance.TriggerMeteorShower(lifetime);
                        mpSyncedEventPos = null;
                    }
                }
                else if (msg.EventType == 9)
                {
                    // SharedCount is used as a player id here, and the second argument is fixed at
                    // 4.2.
                    AttachFireToPlayerById(msg.SharedCount, 4.2f);
                }
                else if (msg.EventType == 10)
                {
                    if (IsMultiplayerClientOnly())
                    {
                        SpawnPackedMeteorLoot(new Vector3(msg.PosX, msg.PosY, msg.PosZ), msg.SharedCount);
                    }
                }
                else if (msg.EventType == 11)
                {
                    if (IsMultiplayerClientOnly())
                    { mpSyncedEventPos = new Vector3(msg.PosX, msg.PosY, msg.PosZ); mpInstance.TriggerLeviathansNest(); mpSyncedEventPos = null; }
                }
                else if (msg.EventType == 12)
                {
                    // Pearl updates are ignored unless the nest event is running on this peer.
                    if (isLeviathanNestActive)
                    {
                        // The low 4 bits hold the pearl index and the next 4 bits hold the lobby's
                        // total. For example, 0x32 (50) gives index 2 and total 3.
                        int pIdx = msg.SharedCount & 0xF;
                        int totalPearls = (msg.SharedCount >> 4) & 0xF;
                        // The slot is nulled rather than removed, so the indices of the other
                        // pearls stay valid.
                        if (pIdx >= 0 && pIdx < leviathanPearlObjs.Count && leviathanPearlObjs[pIdx] != null)
                        { UnityEngine.Object.Destroy(leviathanPearlObjs[pIdx]); leviathanPearlObjs[pIdx] = null; }
                        int prev = leviathanPearlsCollected;
                        // Math.Max keeps the count from ever going down, so duplicate or
                        // out-of-order messages cannot lower progress.
                        leviathanPearlsCollected = System.Math.Max(leviathanPearlsCollected, totalPearls);
                        // The nest completes at 5 pearls. A notification appears only when the
                        // count actually rose, so a repeated message stays silent.
                        if (leviathanPearlsCollected >= 5) { CompleteLeviathansNest(true); }
                        else if (leviathanPearlsCollected > prev) { ShowNotification("ABYSSAL PEARL COLLECTED! (" + leviathanPearlsCollected + "/5)"); }
                    }
                }
                else if (msg.EventType == 13)
                {
                    // Layout: bits 17 and up hold the sender's ObjectId masked to 15 bits, bit 16
                    // is a kill flag, and the low 16 bits hold the damage amount. The local id is
                    // masked the same way, so the two can be compared.
                    int fromObjId = (msg.SharedCount >> 17) & 0x7FFF;
                    int myId = (Player.LocalPlayer != null) ? (Player.LocalPlayer.ObjectId & 0x7FFF) : -1;
                    // The sender's own damage is skipped, and nothing happens once the boss is
                    // gone or its HP is already at 0.
                    if (fromObjId != myId && isLeviathanNestActive && leviathanBossRoot != null && leviathanHp > 0)
                    {
                        // The amount is at least 1. With the kill flag set, it is raised to the
                        // boss's current HP. For example, amount 40 against 120 HP becomes 120.
                        int baseAmt = System.Math.Max(1, msg.SharedCount & 0xFFFF);
                        bool isKill = ((msg.SharedCount & 0x10000) != 0);
                        if (isKill) baseAmt = System.Math.Max(baseAmt, leviathanHp);
                        DamageLeviathan(baseAmt, new Vector3(msg.PosX, msg.PosY, msg.PosZ), false, true);
                    }
                }
                else if (msg.EventType == 14)
                {
                    SyncRemoteSwarmGullShot(new Vector3(msg.PosX, msg.PosY, msg.PosZ), msg.SharedCount);
                }
                else if (msg.EventType == 15)
                {
                    SyncRemoteCustomLootConsumed(new Vector3(msg.PosX, msg.PosY, msg.PosZ), msg.SharedCount);
                }
                else if (msg.EventType == 16)
                {
                    // Layout: bits 16 and up hold the sender's id masked to 15 bits, and the low
                    // 16 bits are passed as the first argument to DetonateSeaMine.
                    int fromObjId = (msg.SharedCount >> 16) & 0x7FFF;
                    int myId = (Player.LocalPlayer != null) ? (Player.LocalPlayer.ObjectId & 0x7FFF) : -1;
                    if (fromObjId != myId && isLeviathanNestActive)
                    {
                        DetonateSeaMine(msg.SharedCount & 0xFFFF, new Vector3(msg.PosX, msg.PosY, msg.PosZ), true);
                    }
                }
                else if (msg.EventType == 18)
                {
                    int myId = (Player.LocalPlayer != null) ? Player.LocalPlayer.ObjectId : -1;
                    if (msg.SenderObjectId != myId)
                    {
                        // The count is clamped to the range 1 to 12 before spawning. For example,
                        // 0 becomes 1 and 40 becomes 12.
                        SpawnScatteredPowerRings(new Vector3(msg.PosX, msg.PosY, msg.PosZ), Mathf.Clamp(msg.SharedCount, 1, 12));
                    }
                }
                else if (msg.EventType == 19 || msg.EventType == 20)
                {
                    // Types 19 and 20 share this handler. The type decides the first argument to
                    // SpawnOrMove: true for 20, false for 19.
                    int myId = (Player.LocalPlayer != null) ? Player.LocalPlayer.ObjectId : -1;
                    if (msg.SenderObjectId != myId)
                    {
                        Vector3 p = new Vector3(msg.PosX, msg.PosY, msg.PosZ);
                        // Three 10-bit fields each map to the range -1 to 1 as v/511 - 1. For
                        // example, 0 gives -1, 511 gives 0 and 1022 gives 1.
                        float qx = ((msg.SharedCount & 1023) / 511f) - 1f;
                        float qy = (((msg.SharedCount >> 10) & 1023) / 511f) - 1f;
                        float qz = (((msg.SharedCount >> 20) & 1023) / 511f) - 1f;
                        Vector3 n = new Vector3(qx, qy, qz);
                        // A near-zero vector (squared length under 0.05) cannot be normalized
                        // reliably, so it falls back to straight up.
                        if (n.sqrMagnitude < 0.05f) n = Vector3.up;
                        PortalSurface.SpawnOrMove(msg.EventType == 20, p, n.normalized, false);
                    }
                }
                else if (msg.EventType == 21)
                {
                    int myId = (Player.LocalPlayer != null) ? Player.LocalPlayer.ObjectId : -1;
                    if (msg.SenderObjectId != myId)
                    {
                        Vector3 p = new Vector3(msg.PosX, msg.PosY, msg.PosZ);
                        // A SharedCount of 0 means removal: every chest within 2 units of the
                        // position is destroyed. Any other value spawns a chest there instead.
                        if (msg.SharedCount == 0)
                        {
                            var remoteChests = FindObjectsOfType<KingdomLootChest>();
                            for (int i = 0; i < remoteChests.Length; i++)
                            {
                                if (remoteChests[i] != null && Vector3.Distance(remoteChests[i].transform.position, p) < 2f)
                                    UnityEngine.Object.Destroy(remoteChests[i].gameObject);
                            }
                        }
                        else SpawnKingdomChestAt(p, false);
                    }
                }
                else if (msg.EventType == 22)
                {
                    int myId = (Player.LocalPlayer != null) ? Player.LocalPlayer.ObjectId : -1;
                    if (msg.SenderObjectId != myId)
                    {
                        Vector3 p = new Vector3(msg.PosX, msg.PosY, msg.PosZ);
                        // This uses the same remove-or-spawn convention as type 21, applied to
                        // meteor cores.
                        if (msg.SharedCount == 0)
                        {
                            var remoteCores = FindObjectsOfType<HardenedMeteorCore>();
                            for (int i = 0; i < remoteCores.Length; i++)
                            {
                                if (remoteCores[i] != null && Vector3.Distance(remoteCores[i].transform.position, p) < 2f)
                                    UnityEngine.Object.Destroy(remoteCores[i].gameObject);
                            }
                        }
                        else SpawnHardenedMeteorCoreAt(p, false);
                    }
                }
                else if (msg.EventType == 23)
                {
                    int myId = (Player.LocalPlayer != null) ? Player.LocalPlayer.ObjectId : -1;
                    if (msg.SenderObjectId != myId)
                    {
                        SpawnCobblestoneBlockAt(new Vector3(msg.PosX, msg.PosY, msg.PosZ), false);
                    }
                }
                else if (msg.EventType == 24)
                {
                    int myId = (Player.LocalPlayer != null) ? Player.LocalPlayer.ObjectId : -1;
                    if (msg.SenderObjectId != myId && isLeviathanNestActive)
                    {
                        // SharedCount is a mine index. As with the pearls, the slot is nulled
                        // rather than removed, so the indices of the other mines stay stable.
                        int mIdx = msg.SharedCount;
                        if (mIdx >= 0 && mIdx < leviathanMineObjs.Count && leviathanMineObjs[mIdx] != null)
                        {
                            UnityEngine.Object.Destroy(leviathanMineObjs[mIdx]); leviathanMineObjs[mIdx] = null;
                        }
                    }
                }
                else if (msg.EventType == 25)
                {
                    int myId = (Player.LocalPlayer != null) ? Player.LocalPlayer.ObjectId : -1;
                    if (msg.SenderObjectId != myId && isStormyNightActive)
                    {
                        // This only resets the timer to 30 while a storm is active, and only for
                        // messages from other players.
                        stormSafeTimer = 30f;
                    }
                }
                else if (msg.EventType == 26)
                {
                    int myId = (Player.LocalPlayer != null) ? Player.LocalPlayer.ObjectId : -1;
                    // Passes false, whereas the exit handler below passes true.
                    if (msg.SenderObjectId != myId) EnterKrakenArena(false);
                }
                else if (msg.EventType == 28)
                {
                    int myId = (Player.LocalPlayer != null) ? Player.LocalPlayer.ObjectId : -1;
                    // SharedCount is passed as the tentacle argument. Messages are ignored unless
                    // the arena is active locally.
                    if (msg.SenderObjectId != myId && isKrakenArenaActive) SeverKrakenTentacle(msg.SharedCount, true);
                }
                else if (msg.EventType == 29)
                {
                    int myId = (Player.LocalPlayer != null) ? Player.LocalPlayer.ObjectId : -1;
                    if (msg.SenderObjectId != myId) RegisterKrakenHarpoonHit(new Vector3(msg.PosX, msg.PosY, msg.PosZ), true);
                }
                else if (msg.EventType == 30)
                {
                    int myId = (Player.LocalPlayer != null) ? Player.LocalPlayer.ObjectId : -1;
                    if (msg.SenderObjectId != myId && isKrakenArenaActive) ExitKrakenArena(true);
                }
                else if (msg.EventType == 5)
                {
                    // This return still runs the finally block, so the flag is cleared.
                    if (!isBioluminescentBloomActive) return;
                    // Math.Max keeps the lobby catch count monotonic, in the same way as the pearl
                    // count. For example, a late message carrying 1 after 2 has no effect.
                    bloomDripFishCaught = System.Math.Max(bloomDripFishCaught, msg.SharedCount);

                    // The bloom ends at 3 catches on every peer that receives the message, not
                    // only on pure clients.
                    if (bloomDripFishCaught >= 3)
                    {
                        bloomBaitInPool = false;
                        EndWorldEvent();
                        if (cobblePreviewObj != null)
                        {
                            UnityEngine.Object.Destroy(cobblePreviewObj);
                            cobblePreviewObj = null;
                        }
                        cobblePlaceTimer = -1f;
                        ShowNotification("BIOLUMINESCENT BLOOM COMPLETE! (3/3 Lobby Drip Fish Caught!)");
                    }
                    else
                    {
                        ShowNotification("LOBBY DRIP FISH CAUGHT! (" + bloomDripFishCaught + "/3)");
                    }
                }
            }
            finally
            {
                // Runs on every exit path, including the early return above and any exception, so
                // later local events can broadcast again.
                mpApplyingRemoteEvent = false;
            }
        }

        /// <summary>
        /// Server-side relay: messages from an active connection are re-broadcast to every client,
        /// and the sender also receives its own message.
        /// </summary>
        private static void OnServerLobbyRewardSync(NetworkConnection conn, ReelboundLobbyRewardSync msg, Channel ch)
        {
            // Messages from a missing or inactive connection are dropped without relaying.
            if (conn == null || !conn.IsActive) return;
            try
            {
                // Exceptions thrown by the broadcast are caught and discarded, so they never reach
                // the message dispatcher.
                InstanceFinder.ServerManager.Broadcast(msg, true, Channel.Reliable);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Awards lobby rewards locally. Type 1 grants a gun token once per key. Type 2 unlocks the
        /// twin titans flag.
        /// </summary>
        private static void OnClientLobbyRewardSync(ReelboundLobbyRewardSync msg, Channel ch)
        {
            if (msg.RewardType == 1)
            {
                // An empty key falls back to the current island's key, so a reward sent without a
                // key is tied to wherever this peer currently is.
                string key = string.IsNullOrEmpty(msg.RewardKey) ? GetCurrentIslandKey() : msg.RewardKey;
                // The key set deduplicates rewards, so a repeated or echoed message for the same
                // key grants nothing twice.
                if (IslandsAwardedGunToken.Contains(key)) return;
                IslandsAwardedGunToken.Add(key);
                GunTokens++;

                string notificationMsg;
                // The key prefix picks the extra reward and which running event to end. Frenzy and
                // leviathan keys also add a perk point, and leviathan keys add 500 money for this
                // player only.
                if (key.StartsWith("frenzy_"))
                {
                    PerkPoints++;
                    if (isFishFrenzyActive) EndWorldEvent();
                    if (cobblePreviewObj != null) { UnityEngine.Object.Destroy(cobblePreviewObj); cobblePreviewObj = null; }
                    cobblePlaceTimer = -1f;
                    notificationMsg = "FISH FRENZY CLEARED (LOBBY)! +1 GUN TOKEN & +1 CARD PACK! Press [F7] to Roll Armory!";
                }
                else if (key.StartsWith("leviathan_"))
                {
                    PerkPoints++;
                    AddLocalPlayerOnlyMoney(500);
                    if (isLeviathanNestActive) EndWorldEvent();
                    if (cobblePreviewObj != null) { UnityEngine.Object.Destroy(cobblePreviewObj); cobblePreviewObj = null; }
                    cobblePlaceTimer = -1f;
                    notificationMsg = "LEVIATHAN'S NEST CLEARED (LOBBY)! +1 Gun Token, +1 Card Pack & +$500!";
                }
                else if (key.StartsWith("pirate_party_"))
                {
                    if (isPiratePartyActive) EndWorldEvent();
                    if (cobblePreviewObj != null) { UnityEngine.Object.Destroy(cobblePreviewObj); cobblePreviewObj = null; }
                    cobblePlaceTimer = -1f;
                    notificationMsg = "PIRATE PARTY CLEARED (LOBBY)! +1 GUN TOKEN! Press [F7] to Roll Armory!";
                }
                else
                {
                    notificationMsg = "LOBBY BOSS DEFEATED! +1 GUN TOKEN! Press [F7] to Roll Armory Case!";
                }

                // The profile is saved after the token and perk changes, so the award persists.
                SaveCurrentProfile();
                ShowNotification(notificationMsg);
            }
            else if (msg.RewardType == 2)
            {
                // The flag test makes this idempotent: a repeated unlock shows no second
                // notification.
                if (msg.RewardKey == "twin_titans" && !LobbyTwinTitansUnlocked)
                {
                    LobbyTwinTitansUnlocked = true;
                    ShowNotification("TWIN TITANS ACTIVATED LOBBY-WIDE! Bosses now spawn in PAIRS (1 Gun Token per Boss Kill)!");
                }
            }
        }

        /// <summary>
        /// Relays card effects the same way OnServerLobbyRewardSync relays rewards.
        /// </summary>
        private static void OnServerFxSync(NetworkConnection conn, ReelboundFxSync msg, Channel ch)
        {
            if (conn == null || !conn.IsActive) return;
            try
            {
                InstanceFinder.ServerManager.Broadcast(msg, true, Channel.Reliable);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Replays another player's card effect locally, keyed by FxType. The whole body sits in a
        /// catch-all, so a failure in any effect never escapes the handler.
        /// </summary>
        private static void OnClientFxSync(ReelboundFxSync msg, Channel ch)
        {
            try
            {
                Player localP = Player.LocalPlayer;
                // Skips the sender's own effects, which it has already played locally.
                if (localP != null && localP.ObjectId == msg.SenderObjectId) return;
                Vector3 p1 = new Vector3(msg.PosX, msg.PosY, msg.PosZ);
                Vector3 p2 = new Vector3(msg.EndX, msg.EndY, msg.EndZ);
                if (msg.FxType == 1)
                {
                    Creature c = FindCreatureByObjectId(msg.TargetObjectId);
                    if (c != null)
                    {
                        // An existing freeze only has its timer reset to 5. A new one is marked
                        // visual-only, so the replay does not re-apply gameplay effects on this
                        // peer.
                        var existing = c.GetComponent<CryoFreezeEffect>();
                        if (existing != null) existing.FreezeTimer = 5f;
                        else
                        {
                            var ccc = c.gameObject.AddComponent<CryoFreezeEffect>();
                            ccc.VisualOnly = true;
                        }
                    }
                }
                else if (msg.FxType == 2)
                {
                    SpawnJaggedLightningArc(p1, p2);
                    Creature c = FindCreatureByObjectId(msg.TargetObjectId);
                    if (c != null)
                    {
                        // An existing shock effect gets its duration reset to 4 seconds rather
                        // than a second component being added.
                        var existing = c.GetComponent<TeslaShockWrapEffect>();
                        if (existing != null) existing.Duration = 4.0f;
                        else c.gameObject.AddComponent<TeslaShockWrapEffect>();
                    }
                }
                else if (msg.FxType == 3)
                {
                    // The vortex object is created at the start position, and its behaviour comes
                    // from the added component.
                    GameObject vObj = new GameObject("Reelbound_RemoteAbyssalVortex");
                    vObj.transform.position = p1;
                    vObj.AddComponent<AbyssalVortexEffect>();
                }
                else if (msg.FxType == 4)
                {
                    // A failure in the particle call is caught on its own, so the sound and debris
                    // below still play.
                    try { ParticleManager.Play("Explosion", p1); } catch { }
                    ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetCardSlamBoomClip(), 0.60f);
                    Spawn3DFxPart(PrimitiveType.Sphere, p1, Quaternion.identity, new Vector3(2.8f, 2.8f, 2.8f), new Color(1.0f, 0.48f, 0.08f, 0.55f), 0.18f, Vector3.zero, false);
                    for (int k = 0; k < 10; k++)
                    {
                        // Ten cube shards alternate between two colours. Each flies in a random
                        // direction at 6 to 13 units per second, plus an upward push of 4.
                        Spawn3DFxPart(PrimitiveType.Cube, p1 + UnityEngine.Random.insideUnitSphere * 0.3f, UnityEngine.Random.rotation, new Vector3(0.14f, 0.14f, 0.28f), (k % 2 == 0) ? new Color(1.0f, 0.35f, 0.05f) : new Color(1.0f, 0.85f, 0.20f), 0.38f, UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(6.0f, 13.0f) + Vector3.up * 4.0f, true);
                    }
                }
                else if (msg.FxType == 5)
                {
                    Creature c = FindCreatureByObjectId(msg.TargetObjectId);
                    if (c != null)
                    {
                        GameObject pObj = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                        pObj.name = "Reelbound_RemoteBossPulse";
                        // The collider is removed so that the visual pulse never blocks physics or
                        // hits.
                        var pCol = pObj.GetComponent<Collider>(); if (pCol != null) Destroy(pCol);
                        pObj.transform.position = c.transform.position + Vector3.up * 0.5f;
                        var pRend = pObj.GetComponent<Renderer>();
                        if (pRend != null)
                        {
                            // Falls back to the mod's own shader if Sprites/Default cannot be
                            // found.
                            Shader sp = Shader.Find("Sprites/Default") ?? CustomWeaponModels.GetColoredShader();
                            Material pm = new Material(sp);
                            pm.color = new Color(1.0f, 0.86f, 0.22f, 0.65f);
                            pRend.material = pm;
                            pRend.shadowCastingMode = ShadowCastingMode.Off;
                        }
                        pObj.AddComponent<BossPulseEffect>();
                    }
                }
                else if (msg.FxType == 6)
                {
                    SpawnShockwaveRing3D(p1, new Color(0.28f, 0.90f, 1.0f, 0.85f), 4.8f, 0.32f);
                    ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetThunderstrikeShockClip(), 0.50f);
                }
                else if (msg.FxType == 7)
                {
                    // Finds the target player with a linear search over all Player objects; if
                    // there is no match, nothing spawns.
                    Player tp = null; var allPs = UnityEngine.Object.FindObjectsOfType<Player>();
                    for (int k = 0; k < allPs.Length; k++) { if (allPs[k] != null && allPs[k].ObjectId == msg.TargetObjectId) { tp = allPs[k]; break; } }
                    if (tp != null)
                    {
                        SpawnHomingBloodOrb(p1, tp, 10, true);
                    }
                }
                else if (msg.FxType == 8)
                { SpawnSolarFlameNodeAt(p1, true); }
            }
            catch { }
        }

        /// <summary>
        /// Linear scan over every Creature in the scene on each call. It returns the first creature
        /// whose ObjectId matches, or null.
        /// </summary>
        private static Creature FindCreatureByObjectId(int oid)
        {
            // Ids of 0 or below return null at once. Senders use 0 to mean no target.
            if (oid <= 0) return null;
            Creature[] all = UnityEngine.Object.FindObjectsOfType<Creature>();
            for (int i = 0; i < all.Length; i++) { if (all[i] != null && all[i].ObjectId == oid) return all[i]; }
            return null;
        }

        /// <summary>
        /// endPos defaults to the zero vector for effects that use only one point.
        /// </summary>
        private static void BroadcastCardFx(byte fxType, int targetOid, Vector3 pos, Vector3 endPos = default)
        {
            if (!IsMultiplayerConnected()) return;
            // Uses 0 as the sender id when there is no local player.
            Player localP = Player.LocalPlayer; int localOid = (localP != null) ? localP.ObjectId : 0;
            ReelboundFxSync msg = new ReelboundFxSync { SenderObjectId = localOid, FxType = fxType, TargetObjectId = targetOid, PosX = pos.x, PosY = pos.y, PosZ = pos.z, EndX = endPos.x, EndY = endPos.y, EndZ = endPos.z };
            try
            {
                // A host broadcasts straight to all clients. A pure client sends to the server,
                // which relays through OnServerFxSync.
                if (InstanceFinder.IsServerStarted) InstanceFinder.ServerManager.Broadcast(msg, false, Channel.Reliable);
                else if (InstanceFinder.IsClientStarted) InstanceFinder.ClientManager.Broadcast(msg, Channel.Reliable);
            }
            catch { }
        }

        private static void BroadcastLobbyTwinTitansUnlock()
        {
            // The flag is set before the connection check, so the unlock also applies offline.
            LobbyTwinTitansUnlocked = true;
            if (!IsMultiplayerConnected()) return;
            ReelboundLobbyRewardSync msg = new ReelboundLobbyRewardSync { RewardType = 2, RewardKey = "twin_titans" };
            try
            {
                if (InstanceFinder.IsServerStarted)
                {
                    InstanceFinder.ServerManager.Broadcast(msg, false, Channel.Reliable);
                }
                else if (InstanceFinder.IsClientStarted)
                {
                    InstanceFinder.ClientManager.Broadcast(msg, Channel.Reliable);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sends a world event to the lobby, using the codes that OnClientWorldEventSync decodes.
        /// The caller must pack SharedCount in the layout that the chosen type expects.
        /// </summary>
        private static void BroadcastWorldEventState(int eventType, Vector3 pos, int sharedCount = 0)
        {
            // Suppressed during replay of a remote event, which prevents an endless echo between
            // peers.
            if (mpApplyingRemoteEvent) return;
            if (!IsMultiplayerConnected()) return;

            // The receiving peer compares this id against its own ObjectId to ignore its own
            // messages.
            int localSenderId = (Player.LocalPlayer != null) ? Player.LocalPlayer.ObjectId : 0;
            ReelboundWorldEventSync msg = new ReelboundWorldEventSync
            {
                EventType = eventType,
                PosX = pos.x,
                PosY = pos.y,
                PosZ = pos.z,
                SharedCount = sharedCount,
                SenderObjectId = localSenderId
            };

            try
            {
                if (InstanceFinder.IsServerStarted)
                {
                    InstanceFinder.ServerManager.Broadcast(msg, false, Channel.Reliable);
                }
                else if (InstanceFinder.IsClientStarted)
                {
                    InstanceFinder.ClientManager.Broadcast(msg, Channel.Reliable);
                }
            }
            catch
            {
            }
        }

        private static void BroadcastLobbyGunTokenReward(string rewardKey)
        {
            if (!IsMultiplayerConnected()) return;
            // A null key is sent as an empty string. Receivers then fall back to their own current
            // island key.
            ReelboundLobbyRewardSync msg = new ReelboundLobbyRewardSync { RewardType = 1, RewardKey = rewardKey ?? "" };
            try
            {
                if (InstanceFinder.IsServerStarted)
                {
                    InstanceFinder.ServerManager.Broadcast(msg, false, Channel.Reliable);
                }
                else if (InstanceFinder.IsClientStarted)
                {
                    InstanceFinder.ClientManager.Broadcast(msg, Channel.Reliable);
                }
            }
            catch
            {
            }
        }
    }
}
