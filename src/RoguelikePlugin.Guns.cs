/*
 * Handles the local player's melee hits, the bioluminescent bloom catch count and pixel-art damage
 * splats for the roguelike mod. The Melee hooks first check that the local player holds the
 * weapon. They then run their own overlap-sphere hit tests and add card effects on top: the katana
 * combo, thunderstrike shocks and the creature card bonuses. PerformDragonScimitarMeleeHit sweeps
 * a cone over seagulls, pirate crew, the leviathan, dummies and creatures. It raises
 * SuppressNormalHitsplats around that sweep so AddDamageNumberPrefix blocks the game's own
 * numbers, and it queues custom splats through SpawnOsrsHitsplat instead. The splat and digit
 * textures are built once from character patterns and cached in roundedTexCache.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using HarmonyLib;
using BepInEx;
using FishNet.Object;
using FishNet.Connection;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {

        /// <summary>
        /// Gates scimitar damage to the boss: the boss is hit only while this is above zero, and a
        /// special attack takes 90% of it.
        /// </summary>
        private static int leviathanHp = 0;

        /// <summary>
        /// Fractional melee damage bonus shared by every melee path. Base swing damage is max(20,
        /// round(35 × (1 + delta))), so 0.2 gives 42, while -0.5 gives 17.5, which rounds to 18 and
        /// is lifted to the floor of 20.
        /// </summary>
        public static float TotalMeleeForceDelta = 0f;
        /// <summary>
        /// Scales the 3.2 base swing radius. For example, 0.25 gives a radius of 4.0, a test sphere
        /// centred 2.2 ahead with radius 2.88, and a final distance cutoff of 4.0.
        /// </summary>
        public static float TotalMeleeHitRadiusDelta = 0f;
        /// <summary>
        /// Running sum of every shock damage value dealt. The code below only ever adds to it, once
        /// per target hit by a shock.
        /// </summary>
        public static int ThunderstrikeBonusDmgTotal = 0;
        /// <summary>
        /// Turns on the extra shock hit during the start-of-swing test and the spark burst with its
        /// 3.4-radius area shock when a target is hit.
        /// </summary>
        public static bool HasThunderstrikeCore = false;



        /// <summary>
        /// Time.time of the last counted bloom catch. Calls arriving within 1.25 seconds of it are
        /// dropped, so the catch-UI hook and the bait hook firing together for one catch count
        /// once.
        /// </summary>
        private static float lastBloomCatchTime = 0f;

        /// <summary>
        /// True only inside the scimitar sweep. The finally there clears it even if a hit throws,
        /// so the game's damage numbers never stay blocked.
        /// </summary>
        internal static bool SuppressNormalHitsplats = false;
        /// <summary>
        /// Pending custom hitsplats. Entries start at Age 0 with a per-kind MaxAge, and this code
        /// only appends to the list.
        /// </summary>
        private static readonly System.Collections.Generic.List<OsrsHitsplatEntry> activeOsrsHitsplats = new System.Collections.Generic.List<OsrsHitsplatEntry>();
        /// <summary>
        /// One bitmap per digit, indexed by digit value: 9 rows of 5 columns, top row first, where
        /// '1' marks a lit pixel.
        /// </summary>
        private static readonly string[][] osrsDigitGlyphs = new string[][]
        {
            new string[]{ "01110","11011","11011","11011","11011","11011","01110","00000","00000" }, // 0
            new string[]{ "00100","01100","10100","00100","00100","00100","11111","00000","00000" }, // 1
            new string[]{ "11110","00011","00001","00010","00100","01000","11111","00000","00000" }, // 2
            new string[]{ "11110","00011","00011","00110","00011","00011","11110","00000","00000" }, // 3
            new string[]{ "00011","00101","01001","10001","11111","00001","00001","00000","00000" }, // 4
            new string[]{ "11111","10000","11110","00011","00011","10011","01110","00000","00000" }, // 5
            new string[]{ "00111","01000","10000","11110","10011","10011","01110","00000","00000" }, // 6
            new string[]{ "11111","00001","00010","00100","01000","10000","10000","00000","00000" }, // 7
            new string[]{ "01110","10011","10011","01110","10011","10011","01110","00000","00000" }, // 8
            new string[]{ "01110","10011","10011","01111","00011","00110","11100","00000","00000" }  // 9
        };
    

        /// <summary>
        /// Runs for the local player's swing only. A knife with the katana card first advances a
        /// 5-step combo and sprays embers along a step-specific arc. Every melee swing then runs
        /// its own hit test that damages each pirate crew member once, plus the leviathan once. All
        /// exceptions are swallowed so the game's swing is never interrupted.
        /// </summary>
        public static void MeleeStartAttackingPostfix(Melee __instance)
        {
            try {
                if (__instance == null) return;
                Player playerObj = Player.LocalPlayer;
                if (playerObj == null || __instance.Holder != playerObj) return;

                if (HasKatanaTransformation && IsKnifeMelee(__instance))
                {
                    unchecked
                    {
                        // The step advances only while the reset timer from the previous swing is
                        // still positive, wrapping 4 back to 0. Otherwise the combo restarts at 0.
                        // Each swing sets the timer to 1.45 seconds.
                        if (katanaComboResetTimer > 0f)
                            katanaComboStep = (katanaComboStep + 1) % 5;
                        else
                            katanaComboStep = 0;
                    }
                    // Step 4 is the finisher: a 0.44 s swing instead of 0.32 s, 16 ember samples
                    // instead of 10, and a slightly louder clip.
                    katanaSwingDuration = (katanaComboStep == 4) ? 0.44f : 0.32f;
                    katanaSwingAnimTimer = 0f;
                    katanaComboResetTimer = 1.45f;

                    // Play the swing sound for the current step of the 5-stage combo
                    ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetKatanaSwingClip(katanaComboStep), (katanaComboStep == 4) ? 0.1f : 0.085f);

                    // Burst fire ember particles forward along the swing arc
                    Camera cam = GetPlayerCamera();
                    if (cam != null)
                    {
                        Vector3 forward = cam.transform.forward;
                        Vector3 right = cam.transform.right;
                        Vector3 up = cam.transform.up;
                        // The arc is centred just under 1 unit in front of the camera and slightly
                        // below eye level.
                        Vector3 sweepStart = cam.transform.position + forward * 0.98f - up * 0.08f;

                        int arcSamples = (katanaComboStep == 4) ? 16 : 10;
                        for (int s = 0; s < arcSamples; s++)
                        {
                            // frac runs evenly from -0.5 to +0.5 across the samples, so with 10
                            // samples s = 0 gives -0.5 and s = 9 gives +0.5. arcSamples is at
                            // least 10, so the divisor is never zero.
                            float frac = ((float)s / (float)(arcSamples - 1)) - 0.5f;
                            Vector3 offsetRight;
                            // Arc shape per step: 0 rises to the right, 1 falls to the right, 2 is
                            // flat horizontal, 3 is vertical, and the finisher alternates between
                            // the two diagonals on even and odd samples.
                            if (katanaComboStep == 0) offsetRight = (right * (frac * 0.90f)) + (up * (frac * 0.55f));
                            else if (katanaComboStep == 1) offsetRight = (right * (frac * 0.90f)) - (up * (frac * 0.55f));
                            else if (katanaComboStep == 2) offsetRight = right * (frac * 1.10f);
                            else if (katanaComboStep == 3) offsetRight = up * (frac * 0.95f);
                            else
                            {
                                // Finisher: alternating diagonal sweeps
                                offsetRight = (((s % 2) == 0) ? (right * (frac * 1.05f) + up * (frac * 0.55f)) : (right * (frac * 1.05f) - up * (frac * 0.55f)));
                            }
                            // The forward push is (0.25 - frac²) × 0.40, which gives 0.1 at the
                            // centre sample and 0 at both ends.
                            Vector3 sweepPos = sweepStart + offsetRight + forward * ((0.25f - (frac * frac)) * 0.40f); // Bow-shaped arc displacement
                            Vector3 vel = forward * UnityEngine.Random.Range(4.8f, 9.2f) + offsetRight * 2.2f + Vector3.up * UnityEngine.Random.Range(0.5f, 1.8f);
                            SpawnFireEmberParticle(sweepPos, vel, UnityEngine.Random.Range(0.07f, 0.15f), UnityEngine.Random.Range(0.18f, 0.34f));
                        }
                    }
                }

                // This hit test runs for every local melee swing, not only the katana.
                Camera camP = GetPlayerCamera();
                if (camP != null)
                {
                    Vector3 originP = camP.transform.position;
                    Vector3 dirP = camP.transform.forward;
                    float radiusP = 3.2f * (1f + TotalMeleeHitRadiusDelta);
                    
                    // The sphere is centred 0.55r ahead with radius 0.72r, so it reaches about
                    // 1.27r forward. The distance check below trims anything past r.
                    Collider[] cols = Physics.OverlapSphere(originP + dirP * (radiusP * 0.55f), radiusP * 0.72f);
                    // A crew member with several colliders appears several times in cols. This set
                    // keeps it to one hit per swing.
                    HashSet<PirateCrewMember> alreadyHit = new HashSet<PirateCrewMember>();
                    bool leviathanHit = false;
                    int baseMeleeDmg = Math.Max(20, (int)Math.Round(35f * (1f + TotalMeleeForceDelta)));
                    // The katana card's effect multiplier is an integer factor on the whole base
                    // damage.
                    if (HasKatanaTransformation && IsKnifeMelee(__instance)) baseMeleeDmg *= GetCardEffectMult("muramasa_katana");

                    for (int i = 0; i < cols.Length; i++)
                    {
                        if (cols[i] == null) continue;
                        PirateCrewMember crew = cols[i].GetComponentInParent<PirateCrewMember>();
                        if (crew != null && !crew.IsDead && !alreadyHit.Contains(crew))
                        {
                            Vector3 hitPt = cols[i].ClosestPoint(originP);
                            Vector3 toHit = hitPt - originP;
                            float dist = toHit.magnitude;
                            // A hit needs the closest point within r and either very near (under
                            // 0.75) or inside a cone where the dot product is at least 0.25, about
                            // 75° from the view direction.
                            if (dist <= radiusP && (dist < 0.75f || Vector3.Dot(dirP, toHit.normalized) >= 0.25f))
                            {
                                alreadyHit.Add(crew);
                                DamagePirateCrew(crew, baseMeleeDmg, hitPt, false);
                                
                                if (HasThunderstrikeCore)
                                {
                                    // Shock damage is max(18, round(22 × (1 + 0.5 × delta))) times
                                    // the card multiplier. For example, a delta of 0.4 gives 22 ×
                                    // 1.2 = 26.4, which rounds to 26.
                                    int bDmgP = Math.Max(18, (int)Math.Round(22f * (1f + TotalMeleeForceDelta * 0.5f))) * GetCardEffectMult("thunderstrike_hammer");
                                    ThunderstrikeBonusDmgTotal += bDmgP;
                                    DamagePirateCrew(crew, bDmgP, hitPt, false);
                                    ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetThunderstrikeShockClip(), 0.70f);
                                    BroadcastCardFx((byte)6, 0, hitPt);
                                }
                            }
                        }
                        // Boss parts have no facing check. The first boss collider within
                        // radiusP + 1.2 calls DamageLeviathan, once per swing.
                        LeviathanBossTarget bossPartCol = cols[i].GetComponentInParent<LeviathanBossTarget>();
                        if (bossPartCol != null && !leviathanHit)
                        {
                            Vector3 hitPt = cols[i].ClosestPoint(originP);
                            if (Vector3.Distance(hitPt, originP) <= radiusP + 1.2f)
                            {
                                leviathanHit = true;
                                DamageLeviathan(baseMeleeDmg, hitPt, bossPartCol.IsHead, false);
                            }
                        }
                    }
                }
            } catch { }
        }

        /// <summary>
        /// Runs after the game's melee registers a hit on one side. It reads the private _curTarget
        /// and _targetHitPoint arrays by reflection to find what was hit and where. A creature gets
        /// the card bonus, on-hit effects and vortex pull. Katana and thunderstrike then add burn,
        /// sparks and an area shock.
        /// </summary>
        public static void MeleeHitTargetPostfix(Melee __instance, int side)
        {
            try {
                if (__instance == null) return;
                Player playerObj = Player.LocalPlayer;
                if (playerObj == null || __instance.Holder != playerObj) return;

                // If either field lookup fails, its array stays null. A missing target array ends
                // the method, while a missing hit-point array falls back to the transform
                // position.
                var tF = typeof(Melee).GetField("_curTarget", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                var hF = typeof(Melee).GetField("_targetHitPoint", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                Transform[] tArr = tF != null ? (tF.GetValue(__instance) as Transform[]) : null;
                Vector3[] hArr = hF != null ? (hF.GetValue(__instance) as Vector3[]) : null;

                // side indexes both arrays, so it is bounds-checked against the target array here
                // and against the hit-point array below.
                if (tArr == null || side < 0 || side >= tArr.Length || tArr[side] == null) return;

                Transform hitTrans = tArr[side];
                // The stored hit point is treated as local to the hit transform and converted to
                // world space with TransformPoint.
                Vector3 worldHitPos = (hArr != null && side < hArr.Length) ? hitTrans.TransformPoint(hArr[side]) : hitTrans.position;
                Creature creatureHit = hitTrans.GetComponentInParent<Creature>();

                // A creature hit sets off the same cards as a custom melee hit, with the knife
                // hit's damage: Leviathan Bane's bonus, Sanguine Fang's orb, the Abyssal Vortex.
                if (creatureHit != null)
                {
                    // This uses the same base formula as the start-of-swing test, without the
                    // katana multiplier.
                    int knifeDmg = Math.Max(20, (int)Math.Round(35f * (1f + TotalMeleeForceDelta)));
                    int bonusDmg = GetCardBonusDamage(creatureHit, knifeDmg, 0f);
                    // The bonus lands as a separate LocalHit, only when it is positive.
                    if (bonusDmg > 0) creatureHit.LocalHit(hitTrans, worldHitPos, Vector3.up, playerObj, bonusDmg, true, Vector3.zero, false, false, false);
                    ApplyCardHitEffects(creatureHit, worldHitPos, knifeDmg, false);
                    if (HasTidalVortex) PullWithAbyssalVortex(new HashSet<Creature> { creatureHit }, knifeDmg);
                }

                // Nothing else happens unless the katana or thunderstrike effect is owned.
                if (!HasKatanaTransformation && !HasThunderstrikeCore) return;

                if (HasKatanaTransformation && IsKnifeMelee(__instance))
                {
                    // Burn damage has no 20 floor, unlike the base hit. creatureHit is passed on
                    // even when the struck target was not a creature.
                    int burnDmg = (int)Math.Round(35f * (1f + TotalMeleeForceDelta)) * GetCardEffectMult("muramasa_katana");
                    IgniteTargetWithDragonsBreath(creatureHit, worldHitPos, burnDmg);
                }

                if (HasThunderstrikeCore)
                {
                    ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetThunderstrikeShockClip(), 0.78f);
                    BroadcastCardFx((byte)6, 0, worldHitPos);

                    // If Sprites/Default is not found, matT is null and the sparks keep their
                    // primitive's default material.
                    Shader defShaderT = Shader.Find("Sprites/Default");
                    Material matT = defShaderT != null ? new Material(defShaderT) : null;
                    for (int s = 0; s < 8; s++)
                    {
                        GameObject spark = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        Collider sCol = spark.GetComponent<Collider>();
                        // The collider is removed so the sparks do not collide with anything while
                        // they fly.
                        if (sCol != null) UnityEngine.Object.Destroy(sCol);
                        spark.transform.position = worldHitPos + UnityEngine.Random.insideUnitSphere * 0.25f;
                        spark.transform.rotation = UnityEngine.Random.rotation;
                        spark.transform.localScale = new Vector3(0.045f, 0.38f, 0.045f);
                        Renderer sRen = spark.GetComponent<Renderer>();
                        if (sRen != null && matT != null)
                        {
                            // Each spark gets its own material copy, destroyed together with the
                            // spark after 0.26 s. The shared template is destroyed once the loop
                            // ends.
                            Material mat = new Material(matT);
                            mat.color = ((s % 2) == 0) ? new Color(0.45f, 0.92f, 1.0f, 1.0f) : new Color(1.0f, 0.94f, 0.38f, 1.0f);
                            sRen.material = mat;
                            UnityEngine.Object.Destroy(mat, 0.26f);
                            sRen.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                        }
                        // The ShellCasing component is given a random outward velocity with an
                        // upward bias and a random spin.
                        ShellCasing pSc = spark.AddComponent<ShellCasing>();
                        pSc.Velocity = UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(3.5f, 7.5f) + Vector3.up * 2.5f;
                        pSc.SpinVel = UnityEngine.Random.insideUnitSphere * 620f;
                        UnityEngine.Object.Destroy(spark, 0.26f);
                    }
                    if (matT != null) UnityEngine.Object.Destroy(matT);

                    // The area shock hits each creature and each crew member within 3.4 of the hit
                    // point once, and each hit adds baseShockDmg to the running total.
                    Collider[] explCols = Physics.OverlapSphere(worldHitPos, 3.4f);
                    HashSet<Creature> alreadyHitTargets = new HashSet<Creature>();
                    HashSet<PirateCrewMember> alreadyHitCrew = new HashSet<PirateCrewMember>();
                    int baseShockDmg = Math.Max(18, (int)Math.Round(22f * (1f + TotalMeleeForceDelta * 0.5f))) * GetCardEffectMult("thunderstrike_hammer");
                    for (int i = 0; i < explCols.Length; i++)
                    {
                        if (explCols[i] == null) continue;
                        Creature target = explCols[i].GetComponentInParent<Creature>();
                        if (target != null && !target.IsDead && !alreadyHitTargets.Contains(target))
                        {
                            alreadyHitTargets.Add(target);
                            // The inner try keeps one failed hit from stopping the loop over the
                            // remaining colliders.
                            try
                            {
                                ThunderstrikeBonusDmgTotal += baseShockDmg;
                                target.LocalHit(target.transform, target.transform.position + Vector3.up * 0.2f, Vector3.up, playerObj, baseShockDmg, false, Vector3.up * 3f, false, false, false);
                            } catch {}
                        }
                        PirateCrewMember crew = explCols[i].GetComponentInParent<PirateCrewMember>();
                        if (crew != null && !crew.IsDead && !alreadyHitCrew.Contains(crew))
                        {
                            alreadyHitCrew.Add(crew);
                            try
                            {
                                ThunderstrikeBonusDmgTotal += baseShockDmg;
                                DamagePirateCrew(crew, baseShockDmg, crew.transform.position + Vector3.up * 0.5f, false);
                            } catch {}
                        }
                    }
                }
            } catch { }
        }

        /// <summary>
        /// While the custom hotbar is active with a custom gun equipped, every renderer under the
        /// weapon (inactive ones included) is hidden, except those whose object name starts with
        /// ReelboundCustomGun. Otherwise forceRenderingOff is cleared on all of them. A renderer is
        /// re-enabled only if it is found in, and removed from, hiddenByCustomGunRenderers, so
        /// renderers disabled elsewhere stay disabled.
        /// </summary>
        private static void SyncCustomWeaponModel(Weapon weapon)
        {
            if (weapon == null) return;
            Renderer[] allRenderers = weapon.GetComponentsInChildren<Renderer>(true);
            bool customActive = customHotbarActive && !string.IsNullOrEmpty(EquippedCustomGunId);
            for (int r = 0; r < allRenderers.Length; r++)
            {
                if (allRenderers[r] == null) continue;
                if (allRenderers[r].gameObject.name.StartsWith("ReelboundCustomGun")) continue;

                if (customActive)
                {
                    HideRendererTracked(allRenderers[r]);
                }
                else
                {
                    allRenderers[r].forceRenderingOff = false;
                    if (hiddenByCustomGunRenderers.Remove(allRenderers[r]))
                        allRenderers[r].enabled = true;
                }
            }
        }

        /// <summary>
        /// Picks a camera in order of preference: an enabled on-screen camera under the local
        /// player, then Camera.main if it is active, then any active on-screen camera. Cameras with
        /// a targetTexture draw to a texture rather than the screen, so they are skipped.
        /// </summary>
        private static Camera GetPlayerCamera()
        {
            try
            {
                Player playerObj = Player.LocalPlayer;
                if (playerObj != null)
                {
                    Camera[] cams = playerObj.GetComponentsInChildren<Camera>(false);
                    for (int i = 0; i < cams.Length; i++)
                    {
                        if (cams[i] != null && cams[i].enabled && cams[i].targetTexture == null) return cams[i];
                    }
                }
                if (Camera.main != null && Camera.main.isActiveAndEnabled) return Camera.main;

                Camera[] allCams = Camera.allCameras;
                for (int i = 0; i < allCams.Length; i++)
                {
                    if (allCams[i] != null && allCams[i].isActiveAndEnabled && allCams[i].targetTexture == null) return allCams[i];
                }
            }
            catch { }
            // The last fallback can still be null, which is why callers check the result.
            return Camera.main;
        }

        /// <summary>
        /// Counts one drip-fish catch during the bloom event, throttled to one per 1.25 s.
        /// </summary>
        private static void RecordBloomDripCatch()
        {
            if (!isBioluminescentBloomActive) return;
            if (Time.time - lastBloomCatchTime < 1.25f) return;
            lastBloomCatchTime = Time.time;

            // In multiplayer this only broadcasts the next count (current + 1). It leaves the
            // local counter and completion alone.
            if (IsMultiplayerConnected())
            {
                BroadcastWorldEventState(5, bloomSpotPos, bloomDripFishCaught + 1);
            }
            else
            {
                bloomDripFishCaught++;
                // The third catch ends the event, drops the pool bait flag, removes the preview
                // object and disables its placement timer by setting it to -1.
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
                    ShowNotification("BIOLUMINESCENT BLOOM COMPLETE! (3/3 Drip Fish Caught!)");
                }
                else
                {
                    ShowNotification(string.Format("BIOLUMINESCENT DRIP FISH! ({0}/3)", bloomDripFishCaught));
                }
            }
        }

        /// <summary>
        /// A catch counts as a drip fish when bait is in the pool, or when it lands horizontally
        /// within bloomRadius + 9 of the spot. Height is ignored. isDrip is set through the ref
        /// before the game's own handler uses it.
        /// </summary>
        private static void CaughtFishUIPrefix(Vector3 pos, ref bool isDrip)
        {
            if (!isBioluminescentBloomActive) return;
            float dx = pos.x - bloomSpotPos.x;
            float dz = pos.z - bloomSpotPos.z;
            // Squared distances avoid a square root. For example, a bloomRadius of 6 gives a limit
            // of 15² = 225.
            if (bloomBaitInPool || (dx * dx + dz * dz <= (bloomRadius + 9f) * (bloomRadius + 9f)))
            {
                isDrip = true;
                RecordBloomDripCatch();
            }
        }

        /// <summary>
        /// Bait that takes a fish within bloomRadius + 7.5 of the spot also counts as a bloom
        /// catch. Only the server side marks the fish as a drip, but every side records the catch.
        /// </summary>
        private static void BaitAddItemPostfix(Bait __instance, Item item, bool asServer)
        {
            if (!isBioluminescentBloomActive || __instance == null || item == null) return;
            try
            {
                Vector3 baitPos = __instance.transform.position;
                float dx = baitPos.x - bloomSpotPos.x;
                float dz = baitPos.z - bloomSpotPos.z;
                if (dx * dx + dz * dz > (bloomRadius + 7.5f) * (bloomRadius + 7.5f)) return;

                Fish f = item as Fish;
                // If the item is not itself a Fish, the fish is taken from the item's Fish
                // property.
                if (f == null) f = item.Fish;
                if (f != null)
                {
                    if (asServer || FishNet.InstanceFinder.IsServerStarted)
                    {
                        try { f.SetDrip(); } catch { }
                    }
                    RecordBloomDripCatch();
                }
            }
            catch { }
        }

        /// <summary>
        /// When used as a Harmony prefix, returning false skips the original method. The game's
        /// damage number is therefore dropped while SuppressNormalHitsplats is true.
        /// </summary>
        private static bool AddDamageNumberPrefix()
        {
            return !SuppressNormalHitsplats;
        }

        /// <summary>
        /// Builds one of three 25×25 splat textures (normal, special or rainbow) and caches each
        /// under its key. The null check also rebuilds an entry whose texture has been destroyed.
        /// </summary>
        private static Texture2D GetOsrsHitsplatTex(bool isSpecial, bool isRainbow = false)
        {
            string key = isRainbow ? "osrs_hitsplat_px_rainbow_v1" : (isSpecial ? "osrs_hitsplat_px_spec_v2" : "osrs_hitsplat_px_norm_v2");
            Texture2D tex;
            if (roundedTexCache.TryGetValue(key, out tex) && tex != null) return tex;

            // 25x25 pixel hitsplat sprite, one palette index per character
            string[] pattern = new string[]
            {
                "..0..00...........00.....", // y=24
                ".0.0..............00.0...", // y=23
                ".00.0..0...0..0..0.0..0..", // y=22
                ".0.000.00.00..00.00..0...", // y=21
                ".0..111111111111111..0...", // y=20
                "..0122222222222222100....", // y=19
                "...12333333333333210..0..", // y=18
                ".0.12334444444433210.010.", // y=17
                "..0123444444444432100.0..", // y=16
                "..1233444444444433210....", // y=15
                "..012344444444443210.....", // y=14
                "...123444444444433210....", // y=13
                "..012344444444443210.....", // y=12
                "...12334444444433210.....", // y=11
                ".0.12333444444333210.....", // y=10
                "01001233333333332110.....", // y=9
                ".0..122333333332210..0...", // y=8
                "....01222222222210..010..", // y=7
                "...001122222222110...0...", // y=6
                "..0.0.1112222111.00......", // y=5
                "..0..00.111111.0..0......", // y=4
                ".0..0...00.11.00..00.....", // y=3
                ".0.0.....0.00..0..00.....", // y=2
                "0........0......0........", // y=1
                "........00.00....00......"  // y=0
            };
            int size = 25;
            Texture2D t = new Texture2D(size, size, TextureFormat.RGBA32, false);
            t.filterMode = FilterMode.Point;
            t.wrapMode = TextureWrapMode.Clamp;
            Color[] c = new Color[size * size];
            // Pattern characters '0' to '4' map to these five shades, and any other character is
            // transparent. The rainbow variant uses greys and white. Special changes only the '4'
            // fill.
            Color sh0 = isRainbow ? new Color(0.25f, 0.25f, 0.25f, 1f) : new Color(0.24f, 0.03f, 0.03f, 1f); // Deep Shadow (Outline)
            Color sh1 = isRainbow ? new Color(0.55f, 0.55f, 0.55f, 1f) : new Color(0.45f, 0.04f, 0.04f, 1f); // Mid Shadow (Border)
            Color sh2 = isRainbow ? new Color(0.75f, 0.75f, 0.75f, 1f) : new Color(0.64f, 0.03f, 0.03f, 1f); // Dark Shadow (Inner Border)
            Color sh3 = isRainbow ? new Color(0.90f, 0.90f, 0.90f, 1f) : new Color(0.80f, 0f, 0f, 1f);     // Bright Highlight (Shading)
            Color sh4 = isRainbow ? new Color(1f, 1f, 1f, 1f) : (isSpecial ? new Color(0.95f, 0.08f, 0f, 1f) : new Color(0.88f, 0f, 0f, 1f));    // Red fill

            for (int r = 0; r < size; r++)
            {
                string row = pattern[r];
                // Pattern rows are listed top first, but SetPixels starts from the bottom row, so
                // each row is flipped.
                int y = size - 1 - r;
                for (int col = 0; col < size; col++)
                {
                    // Short rows are padded with transparent pixels.
                    char ch = col < row.Length ? row[col] : '.';
                    Color col_ = Color.clear;
                    if (ch == '0') col_ = sh0;
                    else if (ch == '1') col_ = sh1;
                    else if (ch == '2') col_ = sh2;
                    else if (ch == '3') col_ = sh3;
                    else if (ch == '4') col_ = sh4;
                    c[y * size + col] = col_;
                }
            }
            t.SetPixels(c);
            t.Apply();
            roundedTexCache[key] = t;
            return t;
        }

        /// <summary>
        /// Builds a 6×10 texture for digit d, cached per digit. d indexes the glyph table, so it
        /// must be between 0 and 9.
        /// </summary>
        private static Texture2D GetOsrsDigitTex(int d)
        {
            string key = "osrs_digit_v3_" + d;
            Texture2D tex;
            if (roundedTexCache.TryGetValue(key, out tex) && tex != null) return tex;

            string[] pattern = osrsDigitGlyphs[d];
            int w = 6; // 5 px + 1 px right outline
            int h = 10; // 9 px + 1 px bottom outline
            Texture2D t = new Texture2D(w, h, TextureFormat.RGBA32, false);
            t.filterMode = FilterMode.Point;
            t.wrapMode = TextureWrapMode.Clamp;
            Color[] c = new Color[w * h];
            for (int i = 0; i < c.Length; i++) c[i] = Color.clear;

            // Pass 1: Paint 1px Highly-Contrast Black Outline
            for (int r = 0; r < 9; r++)
            {
                for (int col = 0; col < 5; col++)
                {
                    if (pattern[r][col] == '1')
                    {
                        // Each lit pixel is first copied one column right and one row down in
                        // black. The white pass then covers the original positions, leaving a
                        // black edge on the lower-right side of the glyph.
                        int y = h - 1 - (r + 1);
                        c[y * w + (col + 1)] = Color.black;
                    }
                }
            }
            // Pass 2: Paint Crisp White digit glyph over black outline
            for (int r = 0; r < 9; r++)
            {
                for (int col = 0; col < 5; col++)
                {
                    if (pattern[r][col] == '1')
                    {
                        int y = h - 1 - r;
                        c[y * w + col] = Color.white;
                    }
                }
            }
            t.SetPixels(c);
            t.Apply();
            roundedTexCache[key] = t;
            return t;
        }

        /// <summary>
        /// Draws a digit string centred on (cx, cy) using GUI calls, which Unity only accepts
        /// during OnGUI. The pixel size px shrinks so the whole string fits maxWidth, but never
        /// below 1. For example, "123" with px 4 and maxWidth 40 has a logical width of 3 × 5 + 2 =
        /// 17, so chosenPx is about 2.35 and the string fills exactly 40. Non-digit characters draw
        /// nothing but still take a slot.
        /// </summary>
        private static void DrawOsrsPixelDigits(float cx, float cy, string text, float px, float maxWidth, float alpha)
        {
            if (string.IsNullOrEmpty(text)) return;
            int digits = text.Length;
            float totalLogicalWidth = digits * 5f + Mathf.Max(0, digits - 1) * 1f; // 5px char + 1px spacing gap
            float chosenPx = Mathf.Max(1f, Mathf.Min(px, maxWidth / Mathf.Max(1f, totalLogicalWidth)));

            // Glyphs advance 5 pixels plus a 1-pixel gap but are drawn 6 wide, so each glyph's
            // shadow column falls into the gap.
            float glyphW = 6f * chosenPx;
            float glyphH = 10f * chosenPx;
            float gap = 1f * chosenPx;
            float totalWidth = totalLogicalWidth * chosenPx;

            float startX = cx - totalWidth * 0.5f;
            float startY = cy - 9f * chosenPx * 0.5f; // Align center of 9px digit matrix exactly with cy coordinate

            GUI.color = new Color(1f, 1f, 1f, alpha);
            for (int i = 0; i < digits; i++)
            {
                char ch = text[i];
                int disp = ch - '0';
                if (disp >= 0 && disp <= 9)
                {
                    Texture2D digTex = GetOsrsDigitTex(disp);
                    if (digTex != null)
                    {
                        float xPos = startX + i * (5f * chosenPx + gap);
                        GUI.DrawTexture(new Rect(xPos, startY, glyphW, glyphH), digTex, ScaleMode.StretchToFill, true);
                    }
                }
            }
        }

        /// <summary>
        /// Lifetimes are 1.0 s normal, 1.25 s special and 1.65 s rainbow. The random Jitter lies
        /// within ±18 on x and ±10 on y.
        /// </summary>
        private static void SpawnOsrsHitsplat(UnityEngine.Vector3 worldPos, int dmg, bool isSpecial, bool isRainbow = false)
        {
            activeOsrsHitsplats.Add(new OsrsHitsplatEntry
            {
                WorldPos = worldPos,
                Damage = dmg,
                IsSpecial = isSpecial,
                IsRainbow = isRainbow,
                Age = 0f,
                MaxAge = isRainbow ? 1.65f : (isSpecial ? 1.25f : 1.00f),
                Jitter = new UnityEngine.Vector2(UnityEngine.Random.Range(-18f, 18f), UnityEngine.Random.Range(-10f, 10f))
            });
        }

        /// <summary>
        /// Runs one scimitar swing from the camera. It scales damage by tier, bullet level and the
        /// gun damage delta, then gathers colliders in a sphere ahead of the camera and hits each
        /// one that lies in the cone and is not blocked by a wall. Seagulls, pirate crew, the
        /// leviathan, dummies and creatures each use their own rules. Pirates, dummies and
        /// creatures are deduplicated per swing, and the leviathan is hit at most once.
        /// </summary>
        private static void PerformDragonScimitarMeleeHit(bool isSpecial)
        {
            Camera c = GetPlayerCamera();
            if (c == null) return;

            Vector3 origin = c.transform.position;
            Vector3 dir = c.transform.forward;

            DragonScimitarSlashArc.Spawn(origin + dir * 1.15f - c.transform.up * 0.12f, dir, c.transform.right, c.transform.up, isSpecial);

            // For example, tier 3 with bullet level 2 and a delta of 0.1: 38 × 2 × 1.5 = 114, then
            // × 1.5 × 1.1 = 188.1, so 188. As a special, 114 × 2.25 = 256.5 becomes 423.
            int scimTier = Math.Max(1, GetGunTier("dragon_scimitar"));
            float baseMeleeDmgF = 38f;
            if (scimTier >= 2) baseMeleeDmgF *= 2.0f;
            if (scimTier >= 3) baseMeleeDmgF *= 1.5f;
            if (isSpecial) baseMeleeDmgF *= 2.25f;

            baseMeleeDmgF *= (1f + 0.25f * GetBulletLevel("dragon_scimitar")) * (1f + TotalGunDamageDelta);
            int hitDmg = Math.Max(1, (int)Math.Round(baseMeleeDmgF));
            
            float range = isSpecial ? 5.2f : 3.9f;
            // The normal swing accepts targets up to about 81° from the view direction, and the
            // special up to about 99°.
            float coneDot = isSpecial ? -0.15f : 0.15f; // Wide cutting arc
            Vector3 sweepCenter = origin + dir * (range * 0.52f);

            // All layers are searched with trigger colliders included, so trigger-only hitboxes
            // are found too.
            Collider[] cols = Physics.OverlapSphere(sweepCenter, range * 0.62f, ~0, QueryTriggerInteraction.Collide);
            bool hitAnything = false;
            HashSet<PirateCrewMember> pirateHits = new HashSet<PirateCrewMember>();
            HashSet<ScarecrowTestDummy> dummyHits = new HashSet<ScarecrowTestDummy>();
            HashSet<Creature> creatureHits = new HashSet<Creature>();
            bool leviathanHit = false;

            // Raised before any hit so the game's damage numbers stay off for the whole sweep.
            // Each hit spawns a custom splat instead.
            SuppressNormalHitsplats = true;
            try
            {
                for (int i = 0; i < cols.Length; i++)
                {
                    Collider col = cols[i];
                    if (col == null) continue;
                    // Colliders under any Player are skipped, so the swing never hits players.
                    if (col.GetComponentInParent<Player>() != null) continue;

                    Vector3 closest = col.ClosestPoint(origin);
                    Vector3 toTarget = closest - origin;
                    float dist = toTarget.magnitude;
                    if (dist > range) continue;
                    // Within 0.35 the cone check is skipped, so targets almost touching the camera
                    // always count and there is no division by a near-zero distance.
                    if (dist > 0.35f)
                    {
                        float dotAlign = Vector3.Dot(dir, toTarget / dist);
                        if (dotAlign < coneDot) continue;
                    }

                    // A cobblestone wall between the camera and the target blocks the hit, unless
                    // the collider is itself a temporary cobblestone block.
                    if (col.GetComponent<CobblestoneTempBlock>() == null && IsBlockedByCobblestoneWall(origin, closest, col)) continue;

                    if (col.gameObject.name.StartsWith("Reelbound_SwarmSeagull") ||
                        col.gameObject.name == "Reelbound_RainbowSeagull")
                    {
                        HandleSwarmGullShot(col.gameObject);
                        SpawnOsrsHitsplat(closest, hitDmg, isSpecial);
                        hitAnything = true;
                    }

                    PirateCrewMember pirateCrew = col.GetComponentInParent<PirateCrewMember>();
                    if (pirateCrew != null && !pirateCrew.IsDead && !pirateHits.Contains(pirateCrew))
                    {
                        pirateHits.Add(pirateCrew);
                        // The special takes 90% of a pirate's current Hp instead of the fixed
                        // damage. For example, Hp 200 gives 180.
                        int pirateDmg = isSpecial ? Math.Max(1, (int)Math.Round(pirateCrew.Hp * 0.90f)) : hitDmg;
                        DamagePirateCrew(pirateCrew, pirateDmg, closest, false);
                        SpawnOsrsHitsplat(closest + Vector3.up * 0.35f, pirateDmg, isSpecial);
                        hitAnything = true;
                    }
                    LeviathanBossTarget legendaryBossPart = col.GetComponentInParent<LeviathanBossTarget>();
                    if (legendaryBossPart != null && !leviathanHit)
                    {
                        if (isLeviathanNestActive && leviathanBossRoot != null && leviathanHp > 0)
                        {
                            leviathanHit = true;
                            int bDmg = isSpecial ? Math.Max(1, (int)Math.Round(leviathanHp * 0.90f)) : hitDmg;
                            // The displayed number is 1.5× on head parts. DamageLeviathan receives
                            // the unscaled value together with the IsHead flag.
                            int shownHit = Math.Max(1, legendaryBossPart.IsHead ? (int)Math.Round(bDmg * 1.5f) : bDmg);
                            DamageLeviathan(bDmg, closest, legendaryBossPart.IsHead, false);
                            SpawnOsrsHitsplat(closest + Vector3.up * 0.35f, shownHit, isSpecial);
                            hitAnything = true;
                        }
                    }
                    ScarecrowTestDummy d = col.GetComponentInParent<ScarecrowTestDummy>();
                    if (d != null && !dummyHits.Contains(d))
                    {
                        dummyHits.Add(d);
                        d.TakeHit(hitDmg, closest, true, dir);
                        SpawnOsrsHitsplat(closest + Vector3.up * 0.35f, hitDmg, isSpecial);
                        // A burning dummy takes 22% of the hit damage, with a minimum of 8.
                        if (HasDragonsBreathFire) d.Ignite(Math.Max(8, (int)Math.Round(hitDmg * 0.22f)));
                        hitAnything = true;
                    }

                    Creature creature = col.GetComponentInParent<Creature>();
                    if (creature != null && !creature.IsDead && !creatureHits.Contains(creature))
                    {
                        creatureHits.Add(creature);
                        // When current HP can be read, the special takes 90% of it. Otherwise the
                        // normal hit damage is used. The card bonus is added on top, and a kill is
                        // registered if the creature is dead after the hit.
                        ReadCreatureHp(creature, out int curHp, out int maxHp);
                        int exactDmg = (isSpecial && curHp > 0) ? Math.Max(1, (int)Math.Round(curHp * 0.90f)) : hitDmg;
                        exactDmg += GetCardBonusDamage(creature, exactDmg, 0f);
                        Vector3 dirToCreature = (creature.transform.position - origin).normalized;
                        creature.LocalHit(col.transform, closest, dirToCreature, Player.LocalPlayer, exactDmg, true, dirToCreature * (isSpecial ? 9.5f : 5f) + Vector3.up * 2.5f, false, false, false);
                        if (creature.IsDead) RegisterLocalKill(creature.GetInstanceID(), closest, CleanKillTargetName(creature.name));
                        ApplyCardHitEffects(creature, closest, exactDmg, false);
                        SpawnOsrsHitsplat(closest + Vector3.up * 0.35f, exactDmg, isSpecial);
                        if (HasDragonsBreathFire) IgniteTargetWithDragonsBreath(creature, closest, exactDmg);
                        hitAnything = true;
                    }
                }
            }
            finally { SuppressNormalHitsplats = false; }
            // The vortex pulls every creature hit this swing in one call, using the base hit
            // damage rather than each creature's final damage.
            if (HasTidalVortex && creatureHits.Count > 0) PullWithAbyssalVortex(creatureHits, hitDmg);

            // The hit sound plays once per swing, no matter how many targets were hit.
            if (hitAnything) ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetScimitarHitClip(), 0.88f);
        }

        /// <summary>
        /// A fixed set of ids counts as melee, plus any custom gun whose definition sets IsMelee.
        /// An unknown id gives a null definition and counts as false.
        /// </summary>
        private static bool IsMeleeOrToolCustomGun(string gId) { return gId == "dragon_scimitar" || gId == "energy_sword" || gId == "keyblade" || gId == "diamond_pickaxe" || gId == "master_sword" || gId == "harpoon_fish" || GetCustomGunDef(gId)?.IsMelee == true; }
        /// <summary>
        /// Only awp_sniper counts as a sniper.
        /// </summary>
        private static bool IsSniperCustomGun(string gId) { return gId == "awp_sniper"; }
    }
}
