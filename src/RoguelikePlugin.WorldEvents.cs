/*
 * Runs the roguelike's timed world events each frame from UpdateWorldEvents, using shared static
 * flags, timers and object lists in this part of the partial class. Each update advances run time,
 * resolves the pirate party, plays countdown ticks and fades the storm look back out. It then runs
 * at most one active event branch in priority order: bloom, seagull swarm, fish frenzy, stormy
 * night, meteor shower, leviathan nest. When none of those is active, it counts down to schedule
 * the next event. Ending branches call EndWorldEvent and also clear the cobble preview.
 */
#pragma warning disable CS0169, CS0414, CS0618, CS0649, CS0105, CS0108, CS0109
using BepInEx;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using FishNet;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Transporting;

namespace HowToFishRoguelike
{
    [BepInPlugin("com.ixnonor.reelbound", "How to Fish: Roguelike Mod", "0.9.52")]
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// When true, UpdateWorldEvents returns at once, so run time, event timers and effects all
        /// stop advancing.
        /// </summary>
        public static bool isTimeFrozen = false;
		public static int PerkPoints = 0;
		public static int GunTokens = 0;


		/// <summary>
		/// Fish that was on the bait while it sat in the bloom; when the bait becomes empty, one
		/// drip catch is recorded and this is cleared.
		/// </summary>
		private static Item lastBloomHookedFish = null;
		/// <summary>
		/// Seconds the bait still counts as inside the bloom after leaving it; reset to 3 each
		/// frame it is near the bloom.
		/// </summary>
		private static float bloomBaitGraceTimer = 0f;

		/// <summary>
		/// Whether the storm fade-out also lerps the water; set to true once a fade-out completes.
		/// </summary>
		private static bool stormRestoreHadWater = false;
		/// <summary>
		/// Skybox captured the first time one is seen while no storm, meteor shower or fade-out is
		/// running.
		/// </summary>
		private static Material cleanDaytimeSkybox = null;

		/// <summary>
		/// Makes each frenzy award key unique, so every clear can grant a token.
		/// </summary>
		private static int frenzyCompletionCounter = 0;
		/// <summary>
		/// Shared across all frenzy fish, so the player takes at most one bite per second in total.
		/// </summary>
		private static float frenzyBiteCooldown = 0f;

		private static bool worldEventsEnabled = true;
		/// <summary>
		/// The first event fires after 90 seconds; each trigger resets this to 600.
		/// </summary>
		private static float nextWorldEventCountdown = 90f;
		private static bool hasTriggeredFirstWorldEvent = false;
		private static bool hasTriggeredSecondWorldEvent = false;

		private static bool isBioluminescentBloomActive = false;
		private static bool isSeagullSwarmActive = false;
		private static bool isFishFrenzyActive = false;
		private static bool isPiratePartyActive = false;
		private static bool isMeteorShowerActive = false;
		private static bool isLeviathanNestActive = false;

		private static GameObject pirateShipRoot = null;
		private static readonly List<PirateCrewMember> pirateCrewList = new List<PirateCrewMember>();
		private static int pirateAliveCount = 0;
		private static float piratePartyTimer = 0f;

		/// <summary>
		/// Type excluded from the random pick; -1 excludes none.
		/// </summary>
		private static int lastWorldEventType = -1;

		
		/// <summary>
		/// True while the cast bait is in the bloom or still within its grace time.
		/// </summary>
		private static bool bloomBaitInPool = false;
		private static GameObject bloomVisualRoot = null;
		private static List<GameObject> bloomOrbs = new List<GameObject>();
		private static Renderer bloomRingRenderer = null;
		private static LineRenderer bloomRingLine = null;
		private static LineRenderer bloomBeamLine = null;
		
		private static List<SwarmGullEntry> swarmGulls = new List<SwarmGullEntry>();
		/// <summary>
		/// Guards the swarm's completion so the drip-fish drop ends the event only once.
		/// </summary>
		private static bool swarmDripFishDropped = false;
		
		private static List<Creature> frenzyFishList = new List<Creature>();
		private static int frenzyFishKilledCount = 0;
		/// <summary>
		/// Host-side count of frenzy fish still to spawn, released in batches by frenzySpawnTimer.
		/// </summary>
		private static int frenzyPendingSpawns = 0;
		private static float frenzySpawnTimer = 0f;
		/// <summary>
		/// When true, clearing a frenzy grants no perk point or gun token.
		/// </summary>
		private static bool suppressKillRewards = false;

        /// <summary>
        /// Last whole second that played a tick, so each second ticks once; -1 means outside the
        /// ten-second window.
        /// </summary>
        private static int lastCountdownTickSec = -1;

		/// <summary>
		/// Only acts if a MusicManager is in the scene. It requests the boss clips, then reads the
		/// manager's looping AudioSource through reflection. If that source is idle, it loops the
		/// first loaded clip whose name contains "boss". Any exception is swallowed.
		/// </summary>
		private static void PlaySeagullBossMusic()
		{
			try
			{
				MusicManager mm = UnityEngine.Object.FindObjectOfType<MusicManager>();
				if (mm != null)
				{
					// Play the custom remapped boss fight clips
					MusicManager.PlayMusic("BossFight1", "BossFightIntro", 0f, true);
					// The looping source is a non-public instance field, so it is read via
					// reflection; if the field is missing, the fallback is skipped.
					System.Reflection.FieldInfo fiSrc = typeof(MusicManager).GetField("_musicSourceLooping", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
					AudioSource loopingSource = fiSrc != null ? fiSrc.GetValue(mm) as AudioSource : null;
					if (loopingSource != null && !loopingSource.isPlaying)
					{
						// Fallback: search all loaded audio clips for any containing "boss"
						AudioClip[] all = Resources.FindObjectsOfTypeAll<AudioClip>();
						for (int i = 0; i < all.Length; i++)
						{
							if (all[i] != null && all[i].name.ToLower().Contains("boss"))
							{
								loopingSource.clip = all[i];
								loopingSource.loop = true;
								loopingSource.Play();
								break;
							}
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Takes the frame's delta time. Does nothing while time is frozen. At most one event
		/// branch runs per call, and the burn and fire effects update last unless a branch returns
		/// early.
		/// </summary>
		private void UpdateWorldEvents(float dt)
		{
			if (isTimeFrozen) return;
			inGameRunTime += dt;

			if (isPiratePartyActive)
			{
				// Living crew are recounted every frame, so pirates killed elsewhere are picked up
				// here.
				int a = 0;
				for (int i = 0; i < pirateCrewList.Count; i++)
				{
					if (pirateCrewList[i] != null && !pirateCrewList[i].IsDead) a++;
				}
				pirateAliveCount = a;
				
				// With every pirate dead, the boat's dynamite explosion handles the ending if the
				// ship still exists; otherwise the event is ended directly.
				if (a == 0)
				{
					if (pirateShipRoot != null)
					{
						TriggerPirateBoatDynamiteExplosion(false);
					}
					else
					{
						EndWorldEvent();
					}
					
					if (cobblePreviewObj != null)
					{
						UnityEngine.Object.Destroy(cobblePreviewObj);
						cobblePreviewObj = null;
					}
					cobblePlaceTimer = -1f;
				}
				else
				{
					piratePartyTimer -= dt;
					if (piratePartyTimer <= 0f)
					{
						EndWorldEvent();
						if (cobblePreviewObj != null)
						{
							UnityEngine.Object.Destroy(cobblePreviewObj);
							cobblePreviewObj = null;
						}
						cobblePlaceTimer = -1f;
						ShowNotification("PIRATE PARTY ENDED! Time expired (3:30) — surviving pirates retreated!");
					}
				}
			}

			// The tick source is the active event's remaining time during bloom, swarm or frenzy,
			// otherwise the next-event countdown; -1 disables ticks when events are off.
			bool evtBlock = isBioluminescentBloomActive || isSeagullSwarmActive || isFishFrenzyActive;
			float countdownSec = evtBlock ? activeWorldEventTimer : (worldEventsEnabled ? nextWorldEventCountdown : -1f);
			// Example: 9.3 seconds gives ceil 10 and ticks once, and 9.0 gives 9 and ticks again.
			// 10.1 gives 11 and is rejected by the range check.
			if (countdownSec > 0f && countdownSec <= 10.2f)
			{
				int sec = Mathf.CeilToInt(countdownSec);
				if (sec != lastCountdownTickSec && sec >= 1 && sec <= 10)
				{
					lastCountdownTickSec = sec;
					ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetCountdownTickClip(), 0.72f);
				}
			}
			else
			{
				lastCountdownTickSec = -1;
			}
			
			if (!isStormyNightActive && !isMeteorShowerActive && stormRestoreLerp <= 0f)
			{
				if (RenderSettings.skybox != null && cleanDaytimeSkybox == null)
				{
					cleanDaytimeSkybox = RenderSettings.skybox;
				}
			}

			if (!isStormyNightActive && !isMeteorShowerActive && stormRestoreLerp > 0f)
			{
				// The fade drops 0.16 per second, so a full-strength storm look takes about 6.25
				// seconds to clear.
				stormRestoreLerp -= dt * 0.16f;
				if (stormRestoreLerp < 0f) stormRestoreLerp = 0f;
				
				// Water strength follows the same lerp only when stormRestoreHadWater is set;
				// otherwise it is held at 0.
				ApplyStormEnvironment(stormRestoreLerp, stormRestoreHadWater ? stormRestoreLerp : 0f);

				// Near zero, the lerp is snapped to 0, the clean environment is applied once more
				// and underwater visuals are enforced.
				if (stormRestoreLerp <= 0.001f)
				{
					stormRestoreLerp = 0f;
					stormRestoreHadWater = true;
					ApplyStormEnvironment(0f, 0f);
					EnforceStormUnderwaterVisuals(true);
				}
			}

			if (isBioluminescentBloomActive)
			{
				activeWorldEventTimer -= dt;
				// Pulse swings between 0.3 and 1.0 at 4.5 radians per second, about 0.72 cycles a
				// second, and drives every bloom visual below.
				float pulse = 0.65f + 0.35f * Mathf.Sin(Time.time * 4.5f);
				Color eventColor = new Color(0.45f, 1f, 0.28f, 0.42f + 0.22f * pulse);
				
				try
				{
					if (bloomVisualRoot != null)
					{
						// Keeps the bloom visuals 0.12 above the water height at the spot,
						// following waves.
						float wh = WaterManager.GetWaterHeight(bloomSpotPos);
						bloomVisualRoot.transform.position = new Vector3(bloomSpotPos.x, wh + 0.12f, bloomSpotPos.z);
					}
				}
				catch
				{
				}

				if (bloomRingLine != null)
				{
					bloomRingLine.startColor = eventColor;
					bloomRingLine.endColor = eventColor;
					bloomRingLine.widthMultiplier = 0.16f + 0.06f * pulse;
				}
				if (bloomBeamLine != null)
				{
					Color beamColor = new Color(0.48f, 1f, 0.28f, 0.24f + 0.16f * pulse);
					bloomBeamLine.startColor = beamColor;
					bloomBeamLine.endColor = new Color(0.48f, 1f, 0.28f, 0.02f);
					bloomBeamLine.startWidth = 1.1f + 0.35f * pulse;
					bloomBeamLine.endWidth = 0.4f + 0.2f * pulse;
				}
				if (bloomRingRenderer != null && bloomRingRenderer.material != null)
				{
					Color ringColor = new Color(0.42f, 1f, 0.25f, 0.1f + 0.05f * pulse);
					bloomRingRenderer.material.color = ringColor;
					if (bloomRingRenderer.material.HasProperty("_BaseColor"))
					{
						bloomRingRenderer.material.SetColor("_BaseColor", ringColor);
					}
				}
				for (int i = 0; i < bloomOrbs.Count; i++)
				{
					if (bloomOrbs[i] != null)
					{
						// Orbs are spread evenly by angle and rotate together at 0.8 radians per
						// second.
						float ang = Time.time * 0.8f + i * (Mathf.PI * 2f / Mathf.Max(1, bloomOrbs.Count));
						// i % 3 gives 0, 1 or 2, so orbs sit at 0.35, 0.625 or 0.9 of the radius;
						// a radius of 10 gives rings at 3.5, 6.25 and 9.
						float dist = bloomRadius * (0.35f + 0.55f * ((i % 3) / 2f));
						// Each orb bobs between 0.2 and 0.9 above the spot, phase-shifted by its
						// index.
						float yOff = Mathf.Sin(Time.time * 2.4f + i * 0.9f) * 0.35f + 0.55f;
						Vector3 orbPos = new Vector3(
							bloomSpotPos.x + Mathf.Cos(ang) * dist,
							bloomSpotPos.y + yOff,
							bloomSpotPos.z + Mathf.Sin(ang) * dist
						);
						bloomOrbs[i].transform.position = orbPos;
					}
				}

				try
				{
					Player lp = Player.LocalPlayer;
					FishingRod rod = lp != null && lp.Holding != null ? lp.Holding.HeldItem as FishingRod : null;
					if (rod != null && rod.Bait != null)
					{
						Vector3 baitPos = rod.Bait.transform.position;
						float dx = baitPos.x - bloomSpotPos.x;
						float dz = baitPos.z - bloomSpotPos.z;
						// Horizontal check only: the bait counts as near when within bloomRadius +
						// 4, compared squared to avoid a square root.
						bool nearBloom = (dx * dx + dz * dz) <= ((bloomRadius + 4f) * (bloomRadius + 4f));
						// Uses the local hooked item first and falls back to the server's copy.
						Item hookedInBait = rod.Bait.ItemOnBait != null ? rod.Bait.ItemOnBait : rod.Bait.ServerItemOnBait;

						if (nearBloom)
						{
							bloomBaitInPool = true; bloomBaitGraceTimer = 3.0f;
							// While the bait is submerged with nothing hooked, its randomized
							// catch time is capped at 2 seconds. Its time under water also gains
							// an extra 2.5 × dt, so a bite comes sooner in the bloom.
							if (rod.Bait.TimeUnderWater > 0.01f && hookedInBait == null)
							{
								// Both values are auto-property backing fields, written through
								// reflection; a missing field just skips that step.
								FieldInfo f5 = typeof(Bait).GetField("<RandomizedCatchTime>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
								if (f5 != null)
								{
									float catchTime = (float)f5.GetValue(rod.Bait);
									if (catchTime > 2f) f5.SetValue(rod.Bait, 2f);
								}
								FieldInfo f3 = typeof(Bait).GetField("<TimeUnderWater>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
								if (f3 != null)
								{
									float t = (float)f3.GetValue(rod.Bait);
									f3.SetValue(rod.Bait, t + dt * 2.5f);
								}
							}
						}
						else
						{
							// The grace timer only runs down while the bait is out of water and
							// nothing is hooked.
							if (rod.Bait.TimeUnderWater <= 0.01f && hookedInBait == null)
							{
								bloomBaitGraceTimer -= dt;
								if (bloomBaitGraceTimer <= 0f) bloomBaitInPool = false;
							}
						}

						// While in the pool, any hooked Fish is turned into a drip fish every
						// frame and remembered for the catch record below.
						if (bloomBaitInPool && hookedInBait is Fish hookedFish)
						{
							ForceMakeDripFish(hookedFish);
							if (lastBloomHookedFish != hookedInBait) lastBloomHookedFish = hookedInBait;
						}
						else if (lastBloomHookedFish != null && hookedInBait == null)
						{
							lastBloomHookedFish = null;
							RecordBloomDripCatch();
						}
					}
					else
					{
						// With no rod or bait held, a pending drip catch is recorded at once and
						// the grace timer keeps running down.
						if (lastBloomHookedFish != null) { lastBloomHookedFish = null; RecordBloomDripCatch(); }
						bloomBaitGraceTimer -= dt;
						if (bloomBaitGraceTimer <= 0f) bloomBaitInPool = false;
					}
				}
				catch
				{
				}

				if (activeWorldEventTimer <= 0f)
				{
					bloomBaitInPool = false;
					lastBloomHookedFish = null;
					EndWorldEvent();
					if (cobblePreviewObj != null) { UnityEngine.Object.Destroy(cobblePreviewObj); cobblePreviewObj = null; }
					cobblePlaceTimer = -1f;
					ShowNotification("WORLD EVENT ENDED: The Bioluminescent Bloom fades away.");
				}
			}
			else if (isSeagullSwarmActive)
			{
				activeWorldEventTimer -= dt;
				Vector3 center = GetTruePlayerWorldPos();
				// Rainbow hue cycles fully about every 0.71 seconds for the drip-carrying gull.
				Color dripColor = Color.HSVToRGB(Mathf.Repeat(Time.time * 1.4f, 1f), 0.95f, 1f);
				// Iterates backwards so RemoveAt does not skip the next entry.
				for (int i = swarmGulls.Count - 1; i >= 0; i--)
				{
					SwarmGullEntry entry = swarmGulls[i];
					if (entry == null) { swarmGulls.RemoveAt(i); continue; }
					// A gull counts as dead when its bird component is dead or its root object is
					// destroyed.
					bool isDead = (entry.BirdComp != null && entry.BirdComp.IsDead) || entry.RootObj == null;
					if (isDead)
					{
						// A dead gull releases its fish: unparented in world space, physics and
						// colliders re-enabled, and made pickable again.
						if (entry.CarriedFish != null)
						{
							entry.CarriedFish.transform.SetParent(null, true);
							Rigidbody frb = entry.CarriedFish.GetComponent<Rigidbody>();
							if (frb != null) { frb.isKinematic = false; frb.useGravity = true; }
							Collider[] fcs = entry.CarriedFish.GetComponentsInChildren<Collider>(true);
							for (int j = 0; j < fcs.Length; j++) if (fcs[j] != null) fcs[j].enabled = true;
							Refl.SetBool(entry.CarriedFish, "_canPickUp", true);
							// _isInteractable holds an object with a writable Value property,
							// which is set to true through reflection.
							FieldInfo fInt = typeof(Item).GetField("_isInteractable", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
							if (fInt != null)
							{
								object valObj = fInt.GetValue(entry.CarriedFish);
								if (valObj != null)
								{
									PropertyInfo pVal = valObj.GetType().GetProperty("Value", BindingFlags.Public | BindingFlags.Instance);
									if (pVal != null && pVal.CanWrite) pVal.SetValue(valObj, true, null);
								}
							}
							// Dropping the drip fish completes the event. The return also skips
							// this frame's burn and fire effect update.
							if (entry.IsDripCarry && !swarmDripFishDropped)
							{
								swarmDripFishDropped = true;
								entry.CarriedFish = null;
								ShowNotification("RAINBOW SEAGULL DROPPED THE DRIP FISH! Event Complete!");
								EndWorldEvent();
								if (cobblePreviewObj != null) { UnityEngine.Object.Destroy(cobblePreviewObj); cobblePreviewObj = null; }
								cobblePlaceTimer = -1f;
								return;
							}
							else entry.CarriedFish = null;
						}
						swarmGulls.RemoveAt(i);
					}
					else
					{
						if (entry.IsDripCarry && entry.RootObj != null)
						{
							// Only the drip carrier is recoloured, on every renderer including
							// inactive children.
							Renderer[] rs = entry.RootObj.GetComponentsInChildren<Renderer>(true);
							for (int j = 0; j < rs.Length; j++)
							{
								if (rs[j] != null && rs[j].material != null)
								{
									rs[j].material.color = dripColor;
									if (rs[j].material.HasProperty("_BaseColor")) rs[j].material.SetColor("_BaseColor", dripColor);
								}
							}
						}
						Transform birdT = entry.BirdComp != null ? entry.BirdComp.transform : entry.RootObj.transform;
						if (!entry.FlyingAway)
						{
							Transform wingL = birdT.Find("GullWingL");
							Transform wingR = birdT.Find("GullWingR");
							if (wingL != null && wingR != null)
							{
								// Wings flap ±32 degrees around a 10-degree rest angle, offset per
								// gull so they do not move in sync.
								float wang = Mathf.Sin(Time.time * 11.0f + i * 1.3f) * 32.0f;
								wingL.localRotation = Quaternion.Euler(0f, 0f, -10f + wang);
								wingR.localRotation = Quaternion.Euler(0f, 0f, 10f - wang);
							}
						}
						if (!entry.FlyingAway)
						{
							entry.OrbitAngle += entry.OrbitSpeed * dt;
							Vector3 targetPos = new Vector3(
								center.x + Mathf.Cos(entry.OrbitAngle) * entry.OrbitRadius,
								center.y + entry.FlyHeight + Mathf.Sin(Time.time * 2.5f + i) * 1.2f,
								center.z + Mathf.Sin(entry.OrbitAngle) * entry.OrbitRadius
							);
							birdT.position = targetPos;
							// Velocity is the tangent of the orbit circle, so the gull faces its
							// direction of travel.
							Vector3 v = new Vector3(-Mathf.Sin(entry.OrbitAngle) * entry.OrbitSpeed, 0f, Mathf.Cos(entry.OrbitAngle) * entry.OrbitSpeed);
							if (v.sqrMagnitude > 0.0001f) birdT.rotation = Quaternion.LookRotation(v.normalized);
							if (entry.CarriedFish != null)
							{
								Rigidbody frb = entry.CarriedFish.GetComponent<Rigidbody>();
								// The carried fish is made kinematic and hung 0.65 below the gull
								// so physics does not pull it away.
								if (frb != null) frb.isKinematic = true;
								entry.CarriedFish.transform.position = birdT.position + Vector3.down * 0.65f;
							}
						}
						else
						{
							// A departing gull flies away from the player at 32 units per second,
							// with a fixed upward component of 0.35 before normalising.
							Vector3 dir = birdT.position - center;
							dir.y = 0.35f;
							if (dir.sqrMagnitude < 0.01f) dir = Vector3.forward;
							birdT.position += dir.normalized * 32f * dt;
							Vector3 hd = new Vector3(dir.x, 0f, dir.z);
							if (hd.sqrMagnitude > 0.001f) birdT.rotation = Quaternion.LookRotation(hd.normalized);
							if (entry.CarriedFish != null) entry.CarriedFish.transform.position = birdT.position + Vector3.down * 0.65f;
							// Departing gulls and their fish are removed beyond 65 units, or once
							// the timer is 3.5 seconds past zero.
							if (Vector3.Distance(birdT.position, center) > 65f || activeWorldEventTimer <= -3.5f)
							{
								if (entry.CarriedFish != null) SafeDespawnItem(entry.CarriedFish);
								if (entry.RootObj != null) UnityEngine.Object.Destroy(entry.RootObj);
								swarmGulls.RemoveAt(i);
							}
						}
					}
				}
				// At zero every gull departs; the event ends when all are gone or at 4.5 seconds
				// of overtime, whichever comes first.
				if (activeWorldEventTimer <= 0f)
				{
					for (int i = 0; i < swarmGulls.Count; i++) if (swarmGulls[i] != null) swarmGulls[i].FlyingAway = true;
					if (swarmGulls.Count == 0 || activeWorldEventTimer <= -4.5f)
					{
						EndWorldEvent();
						if (cobblePreviewObj != null) { UnityEngine.Object.Destroy(cobblePreviewObj); cobblePreviewObj = null; }
						cobblePlaceTimer = -1f;
						ShowNotification("WORLD EVENT ENDED: The Seagull Swarm flew away!");
					}
				}
			}
			else if (isFishFrenzyActive)
			{
				// Death of the local player fails the frenzy immediately, with no rewards.
				if (Player.LocalPlayer != null && IsPlayerDead(Player.LocalPlayer))
				{
					EndWorldEvent();
					if (cobblePreviewObj != null) { UnityEngine.Object.Destroy(cobblePreviewObj); cobblePreviewObj = null; }
					cobblePlaceTimer = -1f;
					ShowNotification("FISH FRENZY FAILED! You were overwhelmed by the frenzy!");
					return;
				}
				activeWorldEventTimer -= dt;
				frenzyBiteCooldown = Mathf.Max(0f, frenzyBiteCooldown - dt);
				// Only the host spawns fish, two every 0.08 seconds; 10 pending fish take five
				// batches, about 0.4 seconds.
				if (!IsMultiplayerClientOnly() && frenzyPendingSpawns > 0)
				{
					frenzySpawnTimer -= dt;
					if (frenzySpawnTimer <= 0f)
					{
						frenzySpawnTimer = 0.08f;
						int spawnBatch = Mathf.Min(2, frenzyPendingSpawns);
						for (int bt = 0; bt < spawnBatch; bt++)
						{
							SpawnOneFrenzyFish();
							frenzyPendingSpawns--;
						}
					}
				}
				Vector3 fCenter = GetTruePlayerWorldPos();
				for (int i = frenzyFishList.Count - 1; i >= 0; i--)
				{
					Creature fish = frenzyFishList[i];
					// Destroyed or inactive fish are dropped from the list, but only IsDead fish
					// count as kills.
					if (fish == null || fish.IsDead || !fish.gameObject.activeInHierarchy)
					{
						if (fish != null && fish.IsDead) frenzyFishKilledCount++;
						frenzyFishList.RemoveAt(i); continue;
					}
					if (!(fish is AttackingFish))
					{
						Vector3 fDir = fCenter - fish.transform.position;
						fDir.y = 0f;
						Rigidbody rb = fish.GetComponent<Rigidbody>();
						// Non-attacking fish with a non-kinematic body are pulled toward the
						// player at 14 units/s² until within 1.5 units (2.25 squared).
						if (rb != null && !rb.isKinematic && fDir.sqrMagnitude > 2.25f) rb.AddForce(fDir.normalized * 14f, ForceMode.Acceleration);
					}
					Vector3 dDir = fCenter - fish.transform.position;
					dDir.y = 0f;
					// A fish within 2 units bites for 8 damage, unless respawn protection is
					// running; the cooldown starts even when no damage is dealt.
					if (dDir.sqrMagnitude <= 4f && frenzyBiteCooldown <= 0f)
					{
						frenzyBiteCooldown = 1.0f;
						Player lp = Player.LocalPlayer;
						if (lp != null && lp.Vitals != null && respawnProtectionTimer <= 0f)
						{
							SetPendingDeathCause("Fish Frenzy", "Bitten by frenzied fish");
							try { lp.Vitals.TakeDamage(8, fCenter, Vector3.up, false); } catch {}
						}
					}
				}
				// Host-side clear: nothing pending and no fish left. Rewards need at least one
				// kill, rewards not suppressed and a living local player.
				if (!IsMultiplayerClientOnly() && frenzyPendingSpawns <= 0 && frenzyFishList.Count == 0)
				{
					if (!suppressKillRewards && frenzyFishKilledCount > 0 && (Player.LocalPlayer == null || !IsPlayerDead(Player.LocalPlayer)))
					{
						PerkPoints++; frenzyCompletionCounter++;
						// The key joins the island with the completion count. The gun token is
						// granted only if that key is new, while the perk point is always granted.
						string awardKey = "frenzy_" + GetCurrentIslandKey() + "_" + frenzyCompletionCounter;
						if (!IslandsAwardedGunToken.Contains(awardKey))
						{
							IslandsAwardedGunToken.Add(awardKey);
							GunTokens++;
						}
						ShowNotification("FISH FRENZY CLEARED! +1 Gun Token (Lobby) & +1 Perk Point!");
						BroadcastLobbyGunTokenReward(awardKey);
					}
					else ShowNotification("WORLD EVENT ENDED: The Fish Frenzy subsided!");
					EndWorldEvent();
					if (cobblePreviewObj != null) { UnityEngine.Object.Destroy(cobblePreviewObj); cobblePreviewObj = null; }
					cobblePlaceTimer = -1f;
				}
				else if (activeWorldEventTimer <= 0f)
				{
					EndWorldEvent();
					if (cobblePreviewObj != null) { UnityEngine.Object.Destroy(cobblePreviewObj); cobblePreviewObj = null; }
					cobblePlaceTimer = -1f;
					ShowNotification("WORLD EVENT ENDED: The Fish Frenzy subsided!");
				}
			}
			else if (isStormyNightActive)
			{
				UpdateStormyNightEvent(dt);
			}
			else if (isMeteorShowerActive)
			{
				UpdateMeteorShowerEvent(dt);
			}
			else if (isLeviathanNestActive)
			{
				UpdateLeviathansNest(dt);
			}
			else
			{
				// Clients never schedule events. Each trigger saves the profile for the first two
				// events and resets the countdown to 600.
				if (worldEventsEnabled && !IsMultiplayerClientOnly())
				{
					nextWorldEventCountdown -= dt;
					if (nextWorldEventCountdown <= 0f)
					{
						nextWorldEventCountdown = 600f;
						if (!hasTriggeredFirstWorldEvent) { hasTriggeredFirstWorldEvent = true; SaveCurrentProfile(); TriggerBioluminescentBloom(); }
						else if (!hasTriggeredSecondWorldEvent) { hasTriggeredSecondWorldEvent = true; SaveCurrentProfile(); TriggerMeteorShower(-1f); }
						else
						{
							// Types 0 to 6, skipping the last type and skipping 6 unless a lobby
							// player has scuba. With last = 2 and no scuba, the pick is from {0,
							// 1, 3, 4, 5}, so the list is never empty.
							List<int> allowed = new List<int>();
							for (int i = 0; i < 7; i++)
							{
								if (i == 6 && !DoesAnyLobbyPlayerHaveScuba()) continue;
								if (i != lastWorldEventType) allowed.Add(i);
							}
							int choice = allowed[UnityEngine.Random.Range(0, allowed.Count)];
							if (choice == 0) TriggerBioluminescentBloom();
							else if (choice == 1) TriggerSeagullSwarm();
							else if (choice == 2) TriggerFishFrenzy();
							else if (choice == 3) TriggerStormyNight();
							else if (choice == 4) TriggerPirateParty();
							else if (choice == 5) TriggerMeteorShower(-1f);
							else TriggerLeviathansNest();
						}
					}
				}
			}
			UpdatePlayerBurnAndFireFx(dt);
		}

		
    }
}
