using System.Collections.Generic;
using BepInEx;
using UnityEngine;
using UnityEngine.InputSystem;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        // How far a Tesla arc reaches for its next creature.
        private const float TeslaChainRadius = 8f;

        private static int volatileShotCount;
        private static bool volatileShotPending;
        private static bool firingPhantomBonusShot;
        private static bool skyhopperAirJumpUsed;
        private static float tidalRegenTimer;

        /// <summary>
        /// The damage the cards add to one hit on a live creature, counted on their buffs-panel
        /// counters: Horizon Scope's +45% for a gun shot from 18 m on (shotDist 0 for a melee hit),
        /// and Leviathan Bane's +55% against a boss or the twin titan, which pulses on the boss.
        /// </summary>
        private static int GetCardBonusDamage(Creature c, int dmg, float shotDist)
        {
            int bonus = 0;
            if (c == null || c.IsDead) return bonus;
            if (HasLongshotScope && shotDist >= 18f)
            {
                int extra = Mathf.RoundToInt(dmg * 0.45f * GetCardEffectMult("eagle_eye"));
                HorizonLongshotBonusDmgTotal += extra;
                bonus += extra;
            }
            if (HasBossSlayer && (c.BossType != BossType.None || c == activeTwinBoss))
            {
                int extra = Mathf.RoundToInt(dmg * 0.55f * GetCardEffectMult("giant_slayer"));
                LeviathanBaneBonusDmgTotal += extra;
                bonus += extra;
                GameObject pulse = MakeFxPrimitive("Reelbound_BossPulse", PrimitiveType.Sphere, new Color(1.0f, 0.86f, 0.22f, 0.65f));
                pulse.transform.position = c.transform.position + Vector3.up * 0.5f;
                pulse.AddComponent<BossPulseEffect>();
                BroadcastCardFx((byte)5, c.ObjectId, c.transform.position);
            }
            return bonus;
        }

        /// <summary>
        /// The cards set off by one hit on a creature: Sanguine Fang's blood orb on any hit, and on
        /// a gun hit the Cryo-Tipped freeze and the Tesla chain. The other players see each.
        /// </summary>
        private static void ApplyCardHitEffects(Creature c, Vector3 point, int dmg, bool gunHit)
        {
            Player lp = Player.LocalPlayer;
            if (c == null || lp == null) return;
            if (HasSanguineFang && UnityEngine.Random.value < 0.10f)
            {
                SpawnHomingBloodOrb(point, lp, 10 * GetCardEffectMult("vampiric_fang"), false);
                BroadcastCardFx((byte)7, lp.ObjectId, point);
            }
            if (!gunHit) return;
            if (HasCryoRounds && !c.IsDead && UnityEngine.Random.value < 0.33f)
            {
                CryoFreezeEffect freeze = c.GetComponent<CryoFreezeEffect>();
                if (freeze != null) freeze.FreezeTimer = 5.0f; else c.gameObject.AddComponent<CryoFreezeEffect>();
                BroadcastCardFx((byte)1, c.ObjectId, c.transform.position);
            }
            if (HasChainArc) ChainTeslaArc(lp, c, point, dmg);
        }

        /// <summary>
        /// Tesla Arc Coil: an arc from the shooter to the struck creature, then on to the nearest
        /// living creature within TeslaChainRadius of the last, until the rolled number of targets
        /// (52% 2, 30% 3, 12% 4, 5% 5, 1% 6) is struck. Each jump deals half the damage of the one
        /// before, starting at half the shot's, and wraps its creature in a 4 s shock.
        /// </summary>
        private static void ChainTeslaArc(Player lp, Creature first, Vector3 point, int dmg)
        {
            float roll = UnityEngine.Random.value;
            int targets = roll < 0.52f ? 2 : roll < 0.82f ? 3 : roll < 0.94f ? 4 : roll < 0.99f ? 5 : 6;
            Vector3 fromPos = lp.transform.position + Vector3.up * 1.2f;
            SpawnJaggedLightningArc(fromPos, point);
            WrapInTeslaShock(first);
            BroadcastCardFx((byte)2, first.ObjectId, fromPos, point);

            HashSet<Creature> struck = new HashSet<Creature> { first };
            Creature[] creatures = UnityEngine.Object.FindObjectsOfType<Creature>();
            Creature from = first;
            fromPos = point;
            int arcDmg = dmg * GetCardEffectMult("chain_arc");
            for (int t = 1; t < targets; t++)
            {
                Creature next = null;
                float closestDist = TeslaChainRadius;
                for (int i = 0; i < creatures.Length; i++)
                {
                    if (creatures[i] == null || creatures[i].IsDead || struck.Contains(creatures[i])) continue;
                    float dist = Vector3.Distance(from.transform.position, creatures[i].transform.position);
                    if (dist < closestDist) { closestDist = dist; next = creatures[i]; }
                }
                if (next == null) break;
                struck.Add(next);
                Vector3 toPos = next.transform.position + Vector3.up * 0.5f;
                SpawnJaggedLightningArc(fromPos, toPos);
                WrapInTeslaShock(next);
                BroadcastCardFx((byte)2, next.ObjectId, fromPos, toPos);
                arcDmg = Mathf.Max(1, arcDmg / 2);
                TeslaArcBonusDmgTotal += arcDmg;
                next.LocalHit(next.transform, toPos, (toPos - fromPos).normalized, lp, arcDmg, true, Vector3.zero, false, false, false);
                if (next.IsDead) RegisterLocalKill(next.GetInstanceID(), toPos, CleanKillTargetName(next.name));
                from = next;
                fromPos = toPos;
            }
        }

        private static void WrapInTeslaShock(Creature c)
        {
            TeslaShockWrapEffect tesla = c.GetComponent<TeslaShockWrapEffect>();
            if (tesla != null) tesla.Duration = 4.0f; else c.gameObject.AddComponent<TeslaShockWrapEffect>();
        }

        /// <summary>
        /// Abyssal Vortex: a melee swing that struck creatures opens a vortex on the first of them;
        /// every other living creature within 7 m is pulled inward and crushed for a quarter of
        /// the swing's damage.
        /// </summary>
        private static void PullWithAbyssalVortex(HashSet<Creature> struck, int dmg)
        {
            Creature first = null;
            foreach (Creature c in struck) { if (c != null) { first = c; break; } }
            if (first == null) return;
            Vector3 center = first.transform.position;
            GameObject vortexObj = new GameObject("Reelbound_AbyssalVortex");
            vortexObj.transform.position = center;
            vortexObj.AddComponent<AbyssalVortexEffect>();
            BroadcastCardFx((byte)3, 0, center);

            Player lp = Player.LocalPlayer;
            int crush = Mathf.Max(1, Mathf.RoundToInt(dmg * 0.25f)) * GetCardEffectMult("tidal_pull");
            Creature[] creatures = UnityEngine.Object.FindObjectsOfType<Creature>();
            for (int i = 0; i < creatures.Length; i++)
            {
                Creature c = creatures[i];
                if (c == null || c.IsDead || struck.Contains(c)) continue;
                Vector3 toCenter = center - c.transform.position;
                if (toCenter.magnitude > 7f) continue;
                AbyssalVortexBonusDmgTotal += crush;
                c.LocalHit(c.transform, c.transform.position, toCenter.normalized, lp, crush, true, toCenter * 1.6f + Vector3.up * 1.5f, false, false, false);
                if (c.IsDead) RegisterLocalKill(c.GetInstanceID(), c.transform.position, CleanKillTargetName(c.name));
            }
        }

        /// <summary>
        /// Midas Killstreak: a counted kill pays $85 to the local player, with a burst of coins.
        /// </summary>
        private static void PayMidasKill(Vector3 pos)
        {
            if (!HasMidasKill || suppressKillRewards) return;
            AddLocalPlayerOnlyMoney(85 * GetCardEffectMult("midas_harpoon"));
            for (int i = 0; i < 8; i++)
            {
                Spawn3DFxPart(PrimitiveType.Cylinder, pos, Quaternion.Euler(90, i * 45, 0), new Vector3(0.32f, 0.055f, 0.32f), new Color(1f, 0.88f, 0.22f), 0.95f, new Vector3(UnityEngine.Random.Range(-2.5f, 2.5f), UnityEngine.Random.Range(4.5f, 7.5f), UnityEngine.Random.Range(-2.5f, 2.5f)), true);
            }
        }

        /// <summary>
        /// Aegis of the Soulbound: the first death of a run is undone at once, at half the maximum
        /// health. True when the player stands alive again.
        /// </summary>
        private static bool ReviveWithSoulboundAegis(Player lp)
        {
            if (lp == null || lp.Vitals == null) return false;
            HasUsedSoulboundRevive = true;
            pendingDeathCause = null;
            Refl.SetBool(lp.Vitals, "_isDead", false);
            Refl.SetBool(lp.Vitals, "_localIsDead", false);
            int hp = Mathf.Max(1, GetPlayerMaxHp(lp.Vitals) / 2);
            SetVitalsCurrentHealth(lp.Vitals, hp);
            SoulboundReviveHealedTotal += hp;
            ShowNotification("AEGIS OF THE SOULBOUND: REVIVED AT 50% HP!");
            return !IsPlayerDead(lp);
        }

        /// <summary>
        /// Tidal Regeneration heals 2 HP every second; Bloodlust Pulse starts its 15 s frenzy when
        /// health falls below 40%.
        /// </summary>
        private static void UpdateCardVitals(Player lp, float dt)
        {
            if (lp == null || lp.Vitals == null || IsPlayerDead(lp))
            {
                tidalRegenTimer = 0f;
                return;
            }
            if (HasHpRegen)
            {
                tidalRegenTimer += dt;
                if (tidalRegenTimer >= 1f)
                {
                    tidalRegenTimer -= 1f;
                    int heal = Mathf.Min(2 * GetCardEffectMult("sea_breeze_regen"), GetPlayerMaxHp(lp.Vitals) - lp.Vitals.Health);
                    if (heal > 0)
                    {
                        HealPlayerVitals(lp, heal);
                        TidalRegenHealedTotal += heal;
                    }
                }
            }
            if (HasBerserkHeart && !isBloodlustActive && lp.Vitals.HealthPercent < 0.40f)
            {
                isBloodlustActive = true;
                bloodlustActiveTimer = 0f;
                ShowNotification("BLOODLUST PULSE! Frenzy for 15s!");
            }
        }

        /// <summary>
        /// At the end of Bloodlust Pulse's frenzy the card heals the player back to 41% health.
        /// </summary>
        private static void HealAfterBloodlust()
        {
            Player lp = Player.LocalPlayer;
            if (!HasBerserkHeart || lp == null || lp.Vitals == null || IsPlayerDead(lp)) return;
            int heal = Mathf.CeilToInt(GetPlayerMaxHp(lp.Vitals) * 0.41f) - lp.Vitals.Health;
            if (heal <= 0) return;
            HealPlayerVitals(lp, heal);
            BloodlustHealedTotal += heal;
        }

        /// <summary>
        /// Skyhopper Fins: Space in mid-air, once the game's own jump is spent, jumps once more
        /// with the jump force; landing gives the air jump back.
        /// </summary>
        private void HandleSkyhopperDoubleJump(Player lp)
        {
            if (!HasDoubleJump || lp == null || lp.Movement == null) return;
            if (lp.Movement.Grounded)
            {
                skyhopperAirJumpUsed = false;
                return;
            }
            if (skyhopperAirJumpUsed || !CheckKeyDown(Key.Space, KeyCode.Space) || IsAnyReelboundMenuOpen() || lp.Movement.CanJump() || IsPlayerCameraUnderwater()) return;
            Rigidbody rb = lp.Movement.GetComponent<Rigidbody>();
            if (rb == null) return;
            skyhopperAirJumpUsed = true;
            Vector3 v = rb.linearVelocity;
            v.y = f_jumpForce != null ? Refl.GetFloat(lp.Movement, f_jumpForce, 6f) : 6f;
            rb.linearVelocity = v;
        }
    }
}
