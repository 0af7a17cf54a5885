/*
 * Reads creature health through reflection, drives the game's own boss UI during the twin-boss
 * fight, and wires up the mod's FishNet broadcasts. UpdateVanillaDuplicateTwinBossBar runs each
 * update: it finds a second boss once, hides the vanilla boss canvas and countdown while the fight
 * is active, restores them afterwards, and otherwise fills the vanilla bar from ReadCreatureHp,
 * whose maximum is latched per creature in observedCreatureMaxHp. EnsureMultiplayerHooks registers
 * the message serializers once, then per running side adds handlers: the server records each
 * message and relays it to every client, and clients store it in local mirrors keyed by player
 * object id. Registration flags and maps reset whenever a side stops running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using FishNet;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Serializing;
using FishNet.Transporting;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {

        /// <summary>
        /// Returns 0 for a null or empty id and for any gun with no stored level.
        /// </summary>
        private static int GetBulletLevel(string gunId)
        {
            if (string.IsNullOrEmpty(gunId)) return 0;

            if (CustomBulletLevels.ContainsKey(gunId))
            {
                return CustomBulletLevels[gunId];
            }

            return 0;
        }

        // ==================== 三巨头 Boss 战斗显示 ====================
        // 三巨头战期间隐藏原版 BossUI 的画布与倒计时，战斗结束后恢复；
        // 非三巨头战时按 Boss 的真实血量刷新原版血条。



        private static bool vanillaBossUiSuppressed;

        /// <summary>
        /// -1 means no fight in progress; otherwise Time.time of the first active frame.
        /// </summary>
        private static float twinBossFightStartTime = -1f;

        /// <summary>记录每个 Creature 曾观测到的最大 MaxHp，避免血条分母回落。</summary>
        private static readonly Dictionary<int, int> observedCreatureMaxHp = new Dictionary<int, int>();

        /// <summary>
        /// Either boss alive and active is enough, so once unlocked a gameplay scene with just
        /// BossManager.Boss alive also counts as active.
        /// </summary>
        private static bool IsTwinBossFightActive()
        {
            if (!LobbyTwinTitansUnlocked || !IsInGameplayScene()) return false;
            bool bossManagerAlive = BossManager.Boss != null && !BossManager.Boss.IsDead && BossManager.Boss.gameObject.activeInHierarchy;
            bool activeAlive = activeTwinBoss != null && !activeTwinBoss.IsDead && activeTwinBoss.gameObject.activeInHierarchy;
            return bossManagerAlive || activeAlive;
        }

        /// <summary>
        /// 当 BossManager.Boss 已存在时，扫描场景内其余存活的 Creature 寻找第二个 Boss
        /// （BossType != None 或 名称以 _TwinTitan 结尾）；随后按战斗状态隐藏/恢复原版 BossUI，
        /// 非三巨头战时刷新原版血条。
        /// </summary>
        private static void UpdateVanillaDuplicateTwinBossBar(float dt)
        {
            try
            {
                // The scan runs only while unlocked, with no twin yet latched and a BossManager
                // boss present; the first match is kept in activeTwinBoss, which ends the scanning
                // on later frames.
                if (LobbyTwinTitansUnlocked && activeTwinBoss == null && BossManager.Boss != null)
                {
                    Creature[] all = Object.FindObjectsOfType<Creature>();
                    for (int i = 0; i < all.Length; i++)
                    {
                        // BossManager.Boss itself is excluded, so only a second creature can
                        // become the twin.
                        if (all[i] != null && !all[i].IsDead && all[i] != BossManager.Boss
                            && (all[i].BossType != BossType.None || all[i].name.EndsWith("_TwinTitan")))
                        {
                            activeTwinBoss = all[i];
                            break;
                        }
                    }
                }

                bool active = IsTwinBossFightActive();
                if (active)
                {
                    // Set once on the first active frame and kept until the fight ends.
                    if (twinBossFightStartTime < 0f) twinBossFightStartTime = Time.time;
                }
                else
                {
                    twinBossFightStartTime = -1f;
                }

                // The vanilla fields are private, so they are looked up by reflection on each
                // call; a field that is not found gives null and its step is skipped.
                BossUI vanillaUi = Object.FindObjectOfType<BossUI>();
                if (vanillaUi != null)
                {
                    var flags = BindingFlags.NonPublic | BindingFlags.Instance;
                    FieldInfo bossCanvasField = typeof(BossUI).GetField("_bossCanvasLerped", flags);
                    FieldInfo countdownField = typeof(BossUI).GetField("_countdownGroup", flags);
                    Component bossCanvas = bossCanvasField != null ? bossCanvasField.GetValue(vanillaUi) as Component : null;
                    Component countdown = countdownField != null ? countdownField.GetValue(vanillaUi) as Component : null;

                    if (active)
                    {
                        // Only visible objects are switched off, and the flag records that this
                        // code did it.
                        if (bossCanvas != null && bossCanvas.gameObject.activeSelf) bossCanvas.gameObject.SetActive(false);
                        if (countdown != null && countdown.gameObject.activeSelf) countdown.gameObject.SetActive(false);
                        vanillaBossUiSuppressed = true;
                    }
                    else if (vanillaBossUiSuppressed)
                    {
                        // Restoring only when the flag is set means UI the game hid on its own is
                        // not switched back on.
                        if (bossCanvas != null && !bossCanvas.gameObject.activeSelf) bossCanvas.gameObject.SetActive(true);
                        if (countdown != null && !countdown.gameObject.activeSelf) countdown.gameObject.SetActive(true);
                        vanillaBossUiSuppressed = false;
                    }

                    // Fill is current over max: 4200 of 5000 gives 0.84.
                    if (!active && BossManager.Boss != null && !BossManager.Boss.IsDead)
                    {
                        int curHp, maxHp;
                        ReadCreatureHp(BossManager.Boss, out curHp, out maxHp);
                        FieldInfo bossHealthField = typeof(BossUI).GetField("_bossHealth", flags);
                        Image healthImage = bossHealthField != null ? bossHealthField.GetValue(vanillaUi) as Image : null;
                        if (healthImage != null && maxHp > 0)
                        {
                            healthImage.fillAmount = Mathf.Clamp01((float)curHp / (float)maxHp);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>取 SyncVar / 普通 int 字段的当前值（兼容 FishNet SyncVar 包装）。</summary>
        private static int ReadSyncOrIntField(object target, FieldInfo fi)
        {
            // -1 marks a value that could not be read, which callers treat as missing and fall
            // back from.
            if (target == null || fi == null) return -1;
            try
            {
                object raw = fi.GetValue(target);
                if (raw == null) return -1;
                if (raw is int) return (int)raw;
                if (raw is float) return Mathf.RoundToInt((float)raw);
                // Anything not a plain int or float is read through a public Value property, the
                // shape of a FishNet SyncVar wrapper; floats are rounded to the nearest int.
                PropertyInfo pi = raw.GetType().GetProperty("Value", BindingFlags.Public | BindingFlags.Instance);
                if (pi != null)
                {
                    object v = pi.GetValue(raw, null);
                    if (v is int) return (int)v;
                    if (v is float) return Mathf.RoundToInt((float)v);
                }
            }
            catch { }
            return -1;
        }

        /// <summary>
        /// 读取 Creature 当前/最大血量：优先读 `_hp` 字段，其次 Creature.Hp，再次 `_localHp`。
        /// 最大血量取 Creature.MaxHp 与 `_maxHp` 中较大者；若为 Boss，再与 BossManager.BossMaxHp 比较取大，
        /// 并与此前观测到的最大值取大。
        /// 死亡判定走 Creature.IsDead（不看 Hp≤0），存活时当前血量至少为 1。
        /// </summary>
        private static void ReadCreatureHp(Creature c, out int curHp, out int maxHp)
        {
            curHp = 0;
            // Defaults to the boss maximum (at least 1) for any creature, boss or not, when no
            // larger maximum is read below.
            maxHp = Mathf.Max(1, BossManager.BossMaxHp);
            if (c == null || c.IsDead)
            {
                // A dead creature drops its latched maximum and reports 0 current health.
                if (c != null) observedCreatureMaxHp.Remove(c.GetInstanceID());
                curHp = 0;
                return;
            }
            try
            {
                var flags = BindingFlags.NonPublic | BindingFlags.Instance;
                FieldInfo hpField = typeof(Creature).GetField("_hp", flags);
                FieldInfo localHpField = typeof(Creature).GetField("_localHp", flags);
                FieldInfo maxHpField = typeof(Creature).GetField("_maxHp", flags);
                int rawHp = ReadSyncOrIntField(c, hpField);
                int localHp = ReadSyncOrIntField(c, localHpField);
                int rawMax = ReadSyncOrIntField(c, maxHpField);
                // The largest readable maximum wins: a boss with MaxHp 3000 while
                // BossManager.BossMaxHp is 5000 gets 5000.
                int candidateMax = Mathf.Max(c.MaxHp, rawMax);
                if (c.BossType != BossType.None && BossManager.BossMaxHp > 0)
                    candidateMax = Mathf.Max(BossManager.BossMaxHp, candidateMax);
                if (candidateMax > 0)
                    maxHp = candidateMax;
                // Fallback order _hp, then Hp, then _localHp; if none can be read the estimate
                // equals the maximum and the bar shows full.
                int hpEstimate = rawHp >= 0 ? rawHp : (c.Hp >= 0 ? c.Hp : (localHp >= 0 ? localHp : maxHp));
                int instId = c.GetInstanceID();
                int latchedMax = 0;
                observedCreatureMaxHp.TryGetValue(instId, out latchedMax);
                // The latched maximum only grows: a creature healed to 5200 against a 5000 maximum
                // keeps 5200 as its denominator from then on.
                maxHp = Mathf.Max(1, Mathf.Max(latchedMax, Mathf.Max(maxHp, hpEstimate)));
                observedCreatureMaxHp[instId] = maxHp;
                curHp = Mathf.Clamp(hpEstimate, 0, maxHp);
            }
            catch { }
            // A living creature never reports 0, even when a read failed or the value read was 0,
            // so its bar never looks empty.
            if (curHp <= 0 && !c.IsDead) curHp = 1;
        }

        // ==================== 联网同步 ====================
        // 走 FishNet 的自定义 Broadcast：
        //   - 服务器：收到客户端发来的消息后记录并转发给所有客户端；
        //   - 客户端：收到广播后更新本地镜像（武器枪收到后刷新远端玩家身上的立绘枪）。


        private static bool mpSerializersRegistered;
        /// <summary>
        /// These two flags are cleared when their side stops, so hooks are registered again on the
        /// next start.
        /// </summary>
        private static bool mpServerHooksRegistered;
        private static bool mpClientHooksRegistered;

        /// <summary>
        /// True on a client, a host or a server; false when InstanceFinder throws.
        /// </summary>
        private static bool IsMultiplayerConnected()
        {
            try { return InstanceFinder.IsClientStarted || InstanceFinder.IsServerStarted; }
            catch { return false; }
        }
        /// <summary>
        /// True only for a client that is not also the server, i.e. not the host.
        /// </summary>
        private static bool IsMultiplayerClientOnly()
        {
            try { return InstanceFinder.IsClientStarted && !InstanceFinder.IsServerStarted; }
            catch { return false; }
        }

        private static void RegisterMultiplayerSerializersOnce()
        {
            // The flag is set before registering, so this body runs at most once per process even
            // if a registration throws.
            if (mpSerializersRegistered) return;
            mpSerializersRegistered = true;
            try
            {
                // Each reader must consume fields in exactly the order its writer wrote them;
                // changing a message means changing both lambdas alike, or every later field is
                // misread.
                GenericWriter<ReelboundGearSync>.SetWrite((w, m) =>
                {
                    w.WriteInt32(m.PlayerObjectId);
                    // Null strings go out as "" and reads turn a null back into "", so handlers
                    // never see null ids or names.
                    w.WriteString(m.GearId ?? "");
                });
                GenericReader<ReelboundGearSync>.SetRead(r => new ReelboundGearSync
                {
                    PlayerObjectId = r.ReadInt32(),
                    GearId = r.ReadString() ?? ""
                });
                GenericWriter<ReelboundWorldEventSync>.SetWrite((w, m) =>
                {
                    w.WriteInt32(m.EventType);
                    w.WriteSingle(m.PosX);
                    w.WriteSingle(m.PosY);
                    w.WriteSingle(m.PosZ);
                    w.WriteInt32(m.SharedCount);
                    w.WriteInt32(m.SenderObjectId);
                });
                GenericReader<ReelboundWorldEventSync>.SetRead(r => new ReelboundWorldEventSync
                {
                    EventType = r.ReadInt32(),
                    PosX = r.ReadSingle(),
                    PosY = r.ReadSingle(),
                    PosZ = r.ReadSingle(),
                    SharedCount = r.ReadInt32(),
                    SenderObjectId = r.ReadInt32()
                });
                GenericWriter<ReelboundLobbyRewardSync>.SetWrite((w, m) =>
                {
                    w.WriteInt32(m.RewardType);
                    w.WriteString(m.RewardKey ?? "");
                });
                GenericReader<ReelboundLobbyRewardSync>.SetRead(r => new ReelboundLobbyRewardSync
                {
                    RewardType = r.ReadInt32(),
                    RewardKey = r.ReadString() ?? ""
                });
                GenericWriter<ReelboundFxSync>.SetWrite((w, m) =>
                {
                    w.WriteInt32(m.SenderObjectId);
                    // FxType travels as a single unpacked byte, so effect ids must stay within
                    // 0..255.
                    w.WriteUInt8Unpacked(m.FxType);
                    w.WriteInt32(m.TargetObjectId);
                    w.WriteSingle(m.PosX);
                    w.WriteSingle(m.PosY);
                    w.WriteSingle(m.PosZ);
                    w.WriteSingle(m.EndX);
                    w.WriteSingle(m.EndY);
                    w.WriteSingle(m.EndZ);
                });
                GenericReader<ReelboundFxSync>.SetRead(r => new ReelboundFxSync
                {
                    SenderObjectId = r.ReadInt32(),
                    FxType = r.ReadUInt8Unpacked(),
                    TargetObjectId = r.ReadInt32(),
                    PosX = r.ReadSingle(),
                    PosY = r.ReadSingle(),
                    PosZ = r.ReadSingle(),
                    EndX = r.ReadSingle(),
                    EndY = r.ReadSingle(),
                    EndZ = r.ReadSingle()
                });
                GenericWriter<ReelboundPlayerStatsSync>.SetWrite((w, m) =>
                {
                    w.WriteInt32(m.PlayerObjectId);
                    w.WriteString(m.PlayerName ?? "");
                    w.WriteInt32(m.Kills);
                    w.WriteInt32(m.Deaths);
                    w.WriteInt32(m.Prestige);
                    w.WriteString(m.LastKill ?? "");
                    w.WriteString(m.LastDeath ?? "");
                });
                GenericReader<ReelboundPlayerStatsSync>.SetRead(r => new ReelboundPlayerStatsSync
                {
                    PlayerObjectId = r.ReadInt32(),
                    PlayerName = r.ReadString() ?? "",
                    Kills = r.ReadInt32(),
                    Deaths = r.ReadInt32(),
                    Prestige = r.ReadInt32(),
                    LastKill = r.ReadString() ?? "",
                    LastDeath = r.ReadString() ?? ""
                });
            }
            catch { /* 重复注册（类型已被载入）就安全跳过 */ }
        }

        /// <summary>根据当前是服务端 / 客户端挂上对应的广播回调。</summary>
        private static void EnsureMultiplayerHooks()
        {
            // Serializers come first so every message type can be encoded before any handler can
            // receive it.
            RegisterMultiplayerSerializersOnce();
            try
            {
                // 仅服务器端：注册一次“接收客户端 → 还播”的回调
                if (InstanceFinder.ServerManager != null && InstanceFinder.IsServerStarted)
                {
                    // Registered once while the server runs; when it is not running, the else
                    // branch clears the flag and the server maps so a later start begins fresh.
                    if (!mpServerHooksRegistered)
                    {
                        InstanceFinder.ServerManager.RegisterBroadcast<ReelboundGearSync>(OnServerGearSync, false);
                        InstanceFinder.ServerManager.RegisterBroadcast<ReelboundWorldEventSync>(OnServerWorldEventSync, false);
                        InstanceFinder.ServerManager.RegisterBroadcast<ReelboundLobbyRewardSync>(OnServerLobbyRewardSync, false);
                        InstanceFinder.ServerManager.RegisterBroadcast<ReelboundFxSync>(OnServerFxSync, false);
                        InstanceFinder.ServerManager.RegisterBroadcast<ReelboundPlayerStatsSync>(OnServerPlayerStatsSync, false);
                        mpServerHooksRegistered = true;
                    }
                }
                else { mpServerHooksRegistered = false; mpServerGearMap.Clear(); mpServerStatsMap.Clear(); }

                // 仅客户端端：注册一次“收到广播 → 更新镜像”的回调
                if (InstanceFinder.ClientManager != null && InstanceFinder.IsClientStarted)
                {
                    // Same for the client side; when it stops, the mirrors are cleared and the
                    // last-sent markers go back to their initial "__init__" value.
                    if (!mpClientHooksRegistered)
                    {
                        // On a host both sides are running, so both sets of handlers are
                        // registered and the host's own client also receives each relay.
                        InstanceFinder.ClientManager.RegisterBroadcast<ReelboundGearSync>(OnClientGearSync);
                        InstanceFinder.ClientManager.RegisterBroadcast<ReelboundWorldEventSync>(OnClientWorldEventSync);
                        InstanceFinder.ClientManager.RegisterBroadcast<ReelboundLobbyRewardSync>(OnClientLobbyRewardSync);
                        InstanceFinder.ClientManager.RegisterBroadcast<ReelboundFxSync>(OnClientFxSync);
                        InstanceFinder.ClientManager.RegisterBroadcast<ReelboundPlayerStatsSync>(OnClientPlayerStatsSync);
                        mpClientHooksRegistered = true;
                    }
                }
                else { mpClientHooksRegistered = false; mpRemoteGearMap.Clear(); mpLastSentGearId = "__init__"; mpRemoteStatsMap.Clear(); mpLastSentStatsKey = "__init__"; }
            }
            catch { }
        }

        /// <summary>
        /// The server's record of each player's gear, keyed by player object id; a later message
        /// for the same player overwrites it.
        /// </summary>
        private static readonly Dictionary<int, string> mpServerGearMap = new Dictionary<int, string>();   // playerObjectId → gunId
        private static readonly Dictionary<int, string> mpRemoteGearMap = new Dictionary<int, string>();    // playerObjectId → gunId（客户端镜像）
        /// <summary>
        /// Starts at, and is reset to, the "__init__" marker.
        /// </summary>
        private static string mpLastSentGearId = "__init__";


        /// <summary>
        /// The latest whole stats message per player object id, as received by the server.
        /// </summary>
        private static readonly Dictionary<int, ReelboundPlayerStatsSync> mpServerStatsMap = new Dictionary<int, ReelboundPlayerStatsSync>();
        private static string mpLastSentStatsKey = "__init__";


        /// <summary>
        /// Messages from a null or inactive connection are dropped before anything is stored or
        /// relayed.
        /// </summary>
        private static void OnServerGearSync(NetworkConnection conn, ReelboundGearSync msg, Channel ch)
        {
            if (conn == null || !conn.IsActive) return;
            mpServerGearMap[msg.PlayerObjectId] = msg.GearId ?? "";
            // 立即转发给所有客户端
            try { InstanceFinder.ServerManager.Broadcast(msg, false, Channel.Reliable); } catch { }
        }

        private static void OnClientGearSync(ReelboundGearSync msg, Channel ch)
        {
            // The mirror is updated first so the visual refresh that follows sees the new gear.
            mpRemoteGearMap[msg.PlayerObjectId] = msg.GearId ?? "";
            SyncRemotePlayersGearVisuals();
        }

        private static void OnServerPlayerStatsSync(NetworkConnection conn, ReelboundPlayerStatsSync msg, Channel ch)
        {
            if (conn == null || !conn.IsActive) return;
            mpServerStatsMap[msg.PlayerObjectId] = msg;
            try { InstanceFinder.ServerManager.Broadcast(msg, true, Channel.Reliable); } catch { }
        }

        private static void OnClientPlayerStatsSync(ReelboundPlayerStatsSync msg, Channel ch)
        {
            // Clients only mirror stats; nothing is redrawn here.
            mpRemoteStatsMap[msg.PlayerObjectId] = msg;
        }

        // ==================== 生物光 (Bioluminescent Bloom) 联网同步 ====================
        // 服务端收到类型 5 的世界事件时：生物光未激活则丢弃；
        // 否则把 SharedCount 推进到不低于服务端计数 + 1，再转发给所有客户端。
        private static void OnServerWorldEventSync(NetworkConnection conn, ReelboundWorldEventSync msg, Channel ch)
        {
            if (conn == null || !conn.IsActive) return;
            // Only event type 5 is adjusted; every other type is relayed unchanged.
            if (msg.EventType == 5)
            {
                if (!isBioluminescentBloomActive) return;
                // The count never goes backwards: a server count of 3 with an incoming 2 sends 4,
                // while an incoming 7 sends 7.
                int nextCount = Mathf.Max(bloomDripFishCaught + 1, msg.SharedCount);
                msg.SharedCount = nextCount;
            }

            // Relayed to every client, so all of them get the same adjusted count.
            try { InstanceFinder.ServerManager.Broadcast(msg, true, Channel.Reliable); } catch { }
        }
    }
}
