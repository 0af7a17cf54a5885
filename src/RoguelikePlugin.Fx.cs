/*
 * Builds short-lived 3D effects from Unity primitives and line renderers, plus a few procedurally
 * drawn textures kept in static caches. Each Spawn helper creates a GameObject, sets its look, and
 * attaches a MonoBehaviour (Fx3DPartMotion, ShockwaveRing3DEffect, StormLightningBoltEffect or
 * BloodOrbHoming) that animates it and later destroys it, so callers fire and forget.
 * MakeFxPrimitive and MakeFxMaterial are the shared base: every piece is colliderless, shadowless
 * and tinted. TriggerVolatileExplosion combines those visuals with area damage and a network
 * broadcast. The ice-cube and urchin builders instead return a parent object for the caller to
 * place and remove.
 */
using System.Collections.Generic;
using BepInEx;
using UnityEngine;
using UnityEngine.Rendering;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        // Embedded art is not shipped: every slot is blank, so each decode loads nothing and the
        // drawing falls back to the generated art. Nine sheets hold card indices 0..80.
        private static readonly string[] CARD_ART_SHEET_B64 = new string[] { "", "", "", "", "", "", "", "", "" };
        /// <summary>
        /// One texture slot per entry of CARD_ART_SHEET_B64, sized from it so both arrays share
        /// sheet indices.
        /// </summary>
        private static readonly Texture2D[] cardArtSheets = new Texture2D[CARD_ART_SHEET_B64.Length];
        private const string REELBOUND_LOGO_B64 = "";
        private static readonly Dictionary<string, string> singleCardArtB64 = new Dictionary<string, string>();
        private static readonly Dictionary<string, Texture2D> singleCardArtTex = new Dictionary<string, Texture2D>();
        private static Dictionary<string, int> cardArtIndexMap;

        private static Texture2D reelboundLogoBannerTex;
        private static Texture2D reelboundEmblemTex;
        private static Texture2D particleGlowTex;
        private static Texture2D cachedCobblestoneTex;
        private static Texture2D cachedBloodyVignetteTex;
        private static readonly Dictionary<string, Mesh> meteorHighPolyMeshes = new Dictionary<string, Mesh>();
        private static GameObject wearableUrchinRoot;

        private Texture2D btnTex;
        private Texture2D btnHoverTex;
        private Texture2D buffBgTex;
        private Texture2D debuffBgTex;
        private Texture2D pureBuffBgTex;
        private Texture2D pillTagTex;
        private Texture2D overlayRoundedTex;

        /// <summary>
        /// Prefers the built-in Sprites/Default shader and falls back to
        /// CustomWeaponModels.GetColoredShader(); returns null when neither exists, so every caller
        /// checks the result before assigning it.
        /// </summary>
        private static Material MakeFxMaterial(Color col)
        {
            Shader sh = Shader.Find("Sprites/Default") ?? CustomWeaponModels.GetColoredShader();
            if (sh == null)
                return null;
            Material m = new Material(sh);
            m.color = col;
            // Shaders that take their tint from _BaseColor, as URP's do, ignore Material.color, so
            // the colour is written there too whenever the property exists.
            if (m.HasProperty("_BaseColor"))
                m.SetColor("_BaseColor", col);
            return m;
        }

        /// <summary>
        /// If no material can be made, the primitive keeps its default material but still loses its
        /// collider and shadows.
        /// </summary>
        private static GameObject MakeFxPrimitive(string name, PrimitiveType type, Color col)
        {
            GameObject go = GameObject.CreatePrimitive(type);
            go.name = name;
            Collider c = go.GetComponent<Collider>();
            // DestroyImmediate, unlike Destroy, removes the collider within this frame, so debris
            // spawned just before a physics query, such as the OverlapSphere in
            // TriggerVolatileExplosion, cannot be hit by it or get in the way.
            if (c != null)
                UnityEngine.Object.DestroyImmediate(c);
            Renderer r = go.GetComponent<Renderer>();
            if (r != null)
            {
                Material m = MakeFxMaterial(col);
                if (m != null)
                    r.material = m;
                r.shadowCastingMode = ShadowCastingMode.Off;
                r.receiveShadows = false;
            }
            return go;
        }

        /// <summary>
        /// One short-lived debris piece: it flies with the given velocity (pulled down when
        /// useGravity is set), shrinks and fades, and is destroyed after life seconds.
        /// </summary>
        private static void Spawn3DFxPart(PrimitiveType type, Vector3 pos, Quaternion rot, Vector3 scale, Color col, float life, Vector3 velocity, bool useGravity = false)
        {
            // Any failure is swallowed: the piece is simply not shown and the caller carries on.
            try
            {
                GameObject part = MakeFxPrimitive("Reelbound_FxPart", type, col);
                part.transform.position = pos;
                part.transform.rotation = rot;
                part.transform.localScale = scale;
                Fx3DPartMotion motion = part.AddComponent<Fx3DPartMotion>();
                motion.Velocity = velocity;
                motion.UseGravity = useGravity;
                // Life is floored at 0.01 so Fx3DPartMotion's age / Life never divides by zero or
                // a negative value.
                motion.Life = Mathf.Max(0.01f, life);
                motion.BaseColor = col;
                motion.BaseScale = scale;
            }
            catch
            {
            }
        }

        /// <summary>
        /// A flat ring at pos that widens to maxRadius over duration seconds while fading out.
        /// </summary>
        private static void SpawnShockwaveRing3D(Vector3 pos, Color col, float maxRadius, float duration)
        {
            try
            {
                GameObject ringObj = new GameObject("Reelbound_ShockwaveRing");
                ringObj.transform.position = pos;
                LineRenderer lr = ringObj.AddComponent<LineRenderer>();
                // Points are local to the ring object, so Apply draws the circle around the origin
                // and the object's position places it; loop joins the last point back to the
                // first.
                lr.useWorldSpace = false;
                lr.loop = true;
                // This count must equal Segments, because Apply writes exactly that many points by
                // index.
                lr.positionCount = ShockwaveRing3DEffect.Segments;
                Material m = MakeFxMaterial(col);
                if (m != null)
                    lr.material = m;
                lr.startColor = col;
                lr.endColor = col;
                lr.shadowCastingMode = ShadowCastingMode.Off;
                lr.receiveShadows = false;
                ShockwaveRing3DEffect fx = ringObj.AddComponent<ShockwaveRing3DEffect>();
                fx.Line = lr;
                fx.BaseColor = col;
                fx.MaxRadius = Mathf.Max(0.05f, maxRadius);
                fx.Duration = Mathf.Max(0.01f, duration);
                // Setting the points to the minimum radius now keeps the ring from drawing its
                // unset default points during the frame before its first Update.
                fx.Apply(0f);
            }
            catch
            {
            }
        }

        /// <summary>
        /// A zigzag bolt from one point to another: a white core and a wider blue halo that
        /// flicker and vanish together (StormLightningBoltEffect runs the flicker and removal).
        /// </summary>
        private static void SpawnJaggedLightningArc(Vector3 from, Vector3 to)
        {
            try
            {
                GameObject arcObj = new GameObject("Reelbound_JaggedLightningArc");
                arcObj.transform.position = from;
                StormLightningBoltEffect bolt = arcObj.AddComponent<StormLightningBoltEffect>();

                Vector3 span = to - from;
                float dist = span.magnitude;
                // When the two points coincide, dir falls back to forward instead of dividing by
                // zero; jag is then 0 and the bolt collapses onto the single point.
                Vector3 dir = dist > 0.001f ? span / dist : Vector3.forward;
                // side and lift are two axes perpendicular to the bolt; a vertical dir has a zero
                // cross product with up, so right is used instead.
                Vector3 side = Vector3.Cross(dir, Vector3.up);
                if (side.sqrMagnitude < 0.0001f)
                    side = Vector3.Cross(dir, Vector3.right);
                side.Normalize();
                Vector3 lift = Vector3.Cross(side, dir).normalized;
                // Jitter grows by 0.09 per unit of length up to 0.65: a 5-unit bolt swings up to
                // ±0.45, while a 10-unit bolt is capped at ±0.65.
                float jag = Mathf.Min(0.65f, dist * 0.09f);

                // About 2.5 points per unit, clamped to 6..24: a 4-unit bolt gets 10 points, a
                // 1-unit bolt 6, and a 10-unit bolt 24.
                int points = Mathf.Clamp(Mathf.RoundToInt(dist * 2.5f), 6, 24);
                Vector3[] pos = new Vector3[points];
                pos[0] = from;
                pos[points - 1] = to;
                for (int i = 1; i < points - 1; i++)
                {
                    float t = i / (float)(points - 1);
                    // sin(t·π) is 0 at both ends and 1 in the middle, so the zigzag is widest
                    // mid-bolt and tapers into the fixed end points.
                    float sine = Mathf.Sin(t * Mathf.PI);
                    pos[i] = Vector3.Lerp(from, to, t)
                        + side * (UnityEngine.Random.Range(-jag, jag) * sine)
                        + lift * (UnityEngine.Random.Range(-jag, jag) * sine);
                }

                // Both lines keep LineRenderer's default world-space positions, so pos is read in
                // world coordinates and the parent's position does not shift them.
                Material m = MakeFxMaterial(Color.white);
                GameObject coreObj = new GameObject("LightningArcCore");
                coreObj.transform.SetParent(arcObj.transform, false);
                LineRenderer core = coreObj.AddComponent<LineRenderer>();
                core.positionCount = points;
                core.SetPositions(pos);
                core.startWidth = 0.10f;
                core.endWidth = 0.06f;
                if (m != null)
                    core.material = m;
                core.startColor = new Color(0.88f, 0.96f, 1f, 1f);
                core.endColor = core.startColor;
                core.shadowCastingMode = ShadowCastingMode.Off;
                // Both renderers are handed to the bolt through Lines; the halo follows the same
                // path, wider and partly transparent.
                bolt.Lines.Add(core);

                GameObject haloObj = new GameObject("LightningArcHalo");
                haloObj.transform.SetParent(arcObj.transform, false);
                LineRenderer halo = haloObj.AddComponent<LineRenderer>();
                halo.positionCount = points;
                halo.SetPositions(pos);
                halo.startWidth = 0.30f;
                halo.endWidth = 0.16f;
                // The halo gets its own copy of the material so the two renderers never share one
                // instance.
                if (m != null)
                    halo.material = new Material(m);
                halo.startColor = new Color(0.55f, 0.85f, 1f, 0.82f);
                halo.endColor = halo.startColor;
                halo.shadowCastingMode = ShadowCastingMode.Off;
                bolt.Lines.Add(halo);
            }
            catch
            {
            }
        }

        /// <summary>
        /// A red orb that arcs out of start and homes onto the target player (BloodOrbHoming).
        /// Unless visualOnly, it heals healAmount on arrival.
        /// </summary>
        private static void SpawnHomingBloodOrb(Vector3 start, Player target, int healAmount, bool visualOnly)
        {
            // Without a target nothing is created, since the orb would have nowhere to home.
            if (target == null)
                return;
            try
            {
                GameObject orb = MakeFxPrimitive("Reelbound_BloodOrb", PrimitiveType.Sphere, new Color(0.92f, 0.06f, 0.12f, 0.95f));
                orb.transform.position = start;
                orb.transform.localScale = Vector3.one * 0.26f;
                BloodOrbHoming homing = orb.AddComponent<BloodOrbHoming>();
                homing.TargetPlayer = target;
                homing.HealAmount = healAmount;
                homing.VisualOnly = visualOnly;
            }
            catch
            {
            }
        }

        /// <summary>
        /// The Volatile Powder blast: 90 damage (doubled for a prestige-kept card) to every
        /// creature and pirate within 4 units, shown with a fireball flash and embers, and sent to
        /// the other players as card effect 4.
        /// </summary>
        private static void TriggerVolatileExplosion(Vector3 pos, Player source)
        {
            // Wrapped on its own so a failing particle effect still lets the sound, debris and
            // damage go ahead.
            try { ParticleManager.Play("Explosion", pos); } catch { }
            ProceduralGunAudio.PlayOneShot(ProceduralGunAudio.GetCardSlamBoomClip(), 0.60f);
            // A 2.8-unit orange sphere that stays in place and fades within 0.18 s gives the
            // fireball flash.
            Spawn3DFxPart(PrimitiveType.Sphere, pos, Quaternion.identity, new Vector3(2.8f, 2.8f, 2.8f), new Color(1.0f, 0.48f, 0.08f, 0.55f), 0.18f, Vector3.zero, false);
            for (int k = 0; k < 10; k++)
            {
                // Ten embers alternate orange and yellow by parity, leave at 6 to 13 units per
                // second in a random direction plus 4 upward, and fall under gravity for 0.38 s.
                Spawn3DFxPart(PrimitiveType.Cube, pos + UnityEngine.Random.insideUnitSphere * 0.3f, UnityEngine.Random.rotation, new Vector3(0.14f, 0.14f, 0.28f), (k % 2 == 0) ? new Color(1.0f, 0.35f, 0.05f) : new Color(1.0f, 0.85f, 0.20f), 0.38f, UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(6.0f, 13.0f) + Vector3.up * 4.0f, true);
            }

            // The multiplier scales the base damage: with a multiplier of 2 every target takes
            // 180.
            int dmg = 90 * GetCardEffectMult("detonator_crits");
            Collider[] cols = Physics.OverlapSphere(pos, 4f);
            // A body with several colliders is found once per collider; HashSet.Add returns false
            // after the first time, so each creature or crew member takes the blast only once.
            HashSet<Creature> hitCreatures = new HashSet<Creature>();
            HashSet<PirateCrewMember> hitCrew = new HashSet<PirateCrewMember>();
            for (int i = 0; i < cols.Length; i++)
            {
                if (cols[i] == null)
                    continue;
                // GetComponentInParent lets a hit on a child collider count for the creature that
                // owns it.
                Creature target = cols[i].GetComponentInParent<Creature>();
                if (target != null && !target.IsDead && hitCreatures.Add(target))
                {
                    try
                    {
                        VolatilePowderBonusDmgTotal += dmg;
                        Vector3 away = target.transform.position - pos;
                        // Knockback is 4 units straight away from the blast plus 2 upward; a
                        // target exactly at the centre is pushed 6 straight up.
                        Vector3 push = (away.sqrMagnitude > 0.0001f ? away.normalized : Vector3.up) * 4f + Vector3.up * 2f;
                        target.LocalHit(target.transform, target.transform.position + Vector3.up * 0.2f, Vector3.up, source, dmg, false, push, false, false, false);
                    }
                    catch
                    {
                    }
                }
                // The same collider is tested separately for a pirate crew member, so one collider
                // can feed both checks.
                PirateCrewMember crew = cols[i].GetComponentInParent<PirateCrewMember>();
                if (crew != null && !crew.IsDead && hitCrew.Add(crew))
                {
                    try
                    {
                        VolatilePowderBonusDmgTotal += dmg;
                        DamagePirateCrew(crew, dmg, crew.transform.position + Vector3.up * 0.5f, false);
                    }
                    catch
                    {
                    }
                }
            }
            // Sent whether or not anything was hit, so the other players always see the blast.
            BroadcastCardFx((byte)4, 0, pos);
        }

        /// <summary>
        /// A translucent block of ice with frosted edges and cracks, centred at localCenter under
        /// parent (or at that world point when parent is null) and sized by scale. All parts are
        /// named "Reelbound..." so the freeze code skips them as the mod's own.
        /// </summary>
        private static GameObject BuildDetailedIceCube(Transform parent, Vector3 localCenter, Vector3 scale)
        {
            GameObject root = new GameObject("Reelbound_IceCube");
            // The root takes the parent's layer, and AddIcePart copies it on to every part, so
            // cameras and layer masks treat the ice like the thing it encases.
            if (parent != null)
            {
                root.layer = parent.gameObject.layer;
                root.transform.SetParent(parent, false);
            }
            // With no parent, local and world space coincide, so localCenter is then a world
            // position.
            root.transform.localPosition = localCenter;
            root.transform.localRotation = Quaternion.identity;
            // Every part below is laid out inside a unit cube from -0.5 to 0.5, so scale alone
            // sets the block's size.
            root.transform.localScale = scale;

            AddIcePart(root.transform, "Reelbound_IceBody", PrimitiveType.Cube, Vector3.zero, Quaternion.identity, Vector3.one, new Color(0.62f, 0.90f, 1f, 0.38f));
            // The inner core is a little smaller and turned 12 degrees so the two translucent
            // layers do not line up.
            AddIcePart(root.transform, "Reelbound_IceCore", PrimitiveType.Cube, Vector3.zero, Quaternion.Euler(0f, 12f, 0f), Vector3.one * 0.82f, new Color(0.80f, 0.96f, 1f, 0.22f));

            Color edgeCol = new Color(0.90f, 0.98f, 1f, 0.75f);
            const float e = 0.035f;
            // Four sign pairs (a, b) times three axes give the cube's 12 edges; each bar is 1 + e
            // long so neighbouring bars overlap at the corners.
            for (int a = -1; a <= 1; a += 2)
            {
                for (int b = -1; b <= 1; b += 2)
                {
                    AddIcePart(root.transform, "Reelbound_IceEdgeX", PrimitiveType.Cube, new Vector3(0f, a * 0.5f, b * 0.5f), Quaternion.identity, new Vector3(1f + e, e, e), edgeCol);
                    AddIcePart(root.transform, "Reelbound_IceEdgeY", PrimitiveType.Cube, new Vector3(a * 0.5f, 0f, b * 0.5f), Quaternion.identity, new Vector3(e, 1f + e, e), edgeCol);
                    AddIcePart(root.transform, "Reelbound_IceEdgeZ", PrimitiveType.Cube, new Vector3(a * 0.5f, b * 0.5f, 0f), Quaternion.identity, new Vector3(e, e, 1f + e), edgeCol);
                }
            }

            Color crackCol = new Color(1f, 1f, 1f, 0.55f);
            // Five faces get cracks and the bottom face is left out.
            Vector3[] faceNormals = { Vector3.forward, Vector3.back, Vector3.left, Vector3.right, Vector3.up };
            for (int f = 0; f < faceNormals.Length; f++)
            {
                Vector3 n = faceNormals[f];
                // t1 and t2 span the face; for the top face a cross with up would be zero, so
                // right is used.
                Vector3 t1 = Vector3.Cross(n, Mathf.Abs(n.y) > 0.5f ? Vector3.right : Vector3.up).normalized;
                Vector3 t2 = Vector3.Cross(n, t1);
                for (int c = 0; c < 2; c++)
                {
                    // 0.505 places each crack just outside its face so it does not flicker against
                    // the body's surface; two per face make ten cracks.
                    Vector3 onFace = n * 0.505f + t1 * UnityEngine.Random.Range(-0.3f, 0.3f) + t2 * UnityEngine.Random.Range(-0.3f, 0.3f);
                    Quaternion rot = Quaternion.LookRotation(n) * Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 180f));
                    AddIcePart(root.transform, "Reelbound_IceCrack", PrimitiveType.Cube, onFace, rot, new Vector3(UnityEngine.Random.Range(0.25f, 0.5f), 0.012f, 0.004f), crackCol);
                }
            }

            for (int s = 0; s < 6; s++)
            {
                // Six small shards sit on the top face, kept 0.08 inside its edges.
                Vector3 p = new Vector3(UnityEngine.Random.Range(-0.42f, 0.42f), 0.5f, UnityEngine.Random.Range(-0.42f, 0.42f));
                AddIcePart(root.transform, "Reelbound_IceShard", PrimitiveType.Cube, p, UnityEngine.Random.rotation, Vector3.one * UnityEngine.Random.Range(0.06f, 0.12f), new Color(0.72f, 0.95f, 1f, 0.6f));
            }
            return root;
        }

        /// <summary>
        /// SetParent with worldPositionStays false keeps the given values as local ones, inside the
        /// cube's unit space.
        /// </summary>
        private static void AddIcePart(Transform parent, string name, PrimitiveType type, Vector3 localPos, Quaternion localRot, Vector3 localScale, Color col)
        {
            GameObject part = MakeFxPrimitive(name, type, col);
            part.layer = parent.gameObject.layer;
            part.transform.SetParent(parent, false);
            part.transform.localPosition = localPos;
            part.transform.localRotation = localRot;
            part.transform.localScale = localScale;
        }

        /// <summary>
        /// The Urchin Spine Coat as worn gear: a dark shell bristling with spines, built at the
        /// parent's origin. The caller positions it on the body.
        /// </summary>
        private static GameObject BuildWearableUrchinModel(Transform parent)
        {
            GameObject root = new GameObject("Reelbound_UrchinSpineCoat");
            if (parent != null)
            {
                root.layer = parent.gameObject.layer;
                root.transform.SetParent(parent, false);
            }
            root.transform.localPosition = Vector3.zero;
            root.transform.localRotation = Quaternion.identity;
            root.transform.localScale = Vector3.one;

            Shader shader = CustomWeaponModels.GetColoredShader();
            Color shellCol = new Color(0.20f, 0.08f, 0.24f);
            Color spineDark = new Color(0.12f, 0.05f, 0.16f);
            Color spineLight = new Color(0.42f, 0.16f, 0.52f);
            Color tipCol = new Color(0.86f, 0.58f, 0.96f);
            Vector3 shellHalf = new Vector3(0.23f, 0.25f, 0.17f);
            // The shell is an ellipsoid 0.46 wide, 0.5 tall and 0.34 deep.
            CustomWeaponModels.SetMetallic(CustomWeaponModels.AddPart("Reelbound_UrchinShell", PrimitiveType.Sphere, root.transform, Vector3.zero, Vector3.zero, shellHalf * 2f, shellCol, shader), 0.2f, 0.55f);

            // Spine directions follow a golden-angle spiral so they spread evenly over the shell;
            // the ones pointing steeply down are left out so the coat sits on the body.
            const int count = 40;
            // The golden angle, about 2.4 radians; stepping by it keeps neighbouring spines from
            // lining up.
            float golden = Mathf.PI * (3f - Mathf.Sqrt(5f));
            for (int i = 0; i < count; i++)
            {
                // y runs from 0.975 down in steps of 0.05; the skip drops every i from 32 on,
                // leaving 32 spines for i = 0..31.
                float y = 1f - (i + 0.5f) * 2f / count;
                if (y < -0.6f)
                    continue;
                // ring is the radius of the horizontal circle at height y, which keeps dir a unit
                // vector.
                float ring = Mathf.Sqrt(1f - y * y);
                float a = golden * i;
                Vector3 dir = new Vector3(Mathf.Cos(a) * ring, y, Mathf.Sin(a) * ring);
                // Every third spine is longer, 0.30 against 0.22, and gets a tip sphere below: 11
                // of the 32.
                float len = (i % 3 == 0) ? 0.30f : 0.22f;
                // Scaling the unit direction by shellHalf moves each spine's base onto the
                // ellipsoid's surface.
                Vector3 basePos = Vector3.Scale(dir, shellHalf);
                Vector3 euler = Quaternion.LookRotation(dir).eulerAngles;
                // The cube is centred half its length out, so it starts at the shell; LookRotation
                // turns its long z axis along dir.
                CustomWeaponModels.AddPart("Reelbound_UrchinSpine_" + i, PrimitiveType.Cube, root.transform, basePos + dir * (len * 0.5f), euler, new Vector3(0.022f, 0.022f, len), (i % 2 == 0) ? spineDark : spineLight, shader);
                if (i % 3 == 0)
                    CustomWeaponModels.AddPart("Reelbound_UrchinTip_" + i, PrimitiveType.Sphere, root.transform, basePos + dir * len, Vector3.zero, Vector3.one * 0.03f, tipCol, shader);
            }
            return root;
        }

        /// <summary>
        /// A screen overlay for Bloodlust: clear in the middle, deepening to blood red toward the
        /// edges, with drips running down from the top. Built once at 16:9 and stretched.
        /// </summary>
        private static Texture2D GetBloodyVignetteTex()
        {
            // Built once; later calls return the cached texture.
            if (cachedBloodyVignetteTex != null)
                return cachedBloodyVignetteTex;
            // 128 by 72 matches a 16:9 screen, so stretching it does not distort the vignette.
            int w = 128;
            int h = 72;
            Color[] px = new Color[w * h];
            Color edgeRed = new Color(0.62f, 0.02f, 0.05f);
            Color deepRed = new Color(0.30f, 0.0f, 0.02f);
            for (int x = 0; x < w; x++)
            {
                float u = (x + 0.5f) / w;
                // Each column gets a fixed drip length between 0.10 and 0.26 of the height from a
                // product of sines: uneven, but the same on every build.
                float dripLen = 0.10f + 0.16f * Mathf.Abs(Mathf.Sin(x * 0.37f) * Mathf.Sin(x * 0.113f + 1.3f));
                for (int y = 0; y < h; y++)
                {
                    float v = (y + 0.5f) / h;
                    float ex = (u - 0.5f) * 2f;
                    float ey = (v - 0.5f) * 2f;
                    // d is 0 at the centre and 1 in the corners.
                    float d = Mathf.Sqrt(ex * ex + ey * ey) / Mathf.Sqrt(2f);
                    // Fully clear inside d = 0.42; the middle of the right edge (d ≈ 0.707) gives
                    // 0.495, then 0.374 after the 1.4 power.
                    float a = Mathf.Clamp01((d - 0.42f) / 0.58f);
                    a = Mathf.Pow(a, 1.4f);
                    // SetPixels fills rows from the bottom, so v near 1 is the top of the screen
                    // and fromTop measures downward from it.
                    float fromTop = 1f - v;
                    if (fromTop < dripLen)
                        a = Mathf.Max(a, 0.85f * (1f - fromTop / dripLen));
                    // More opaque pixels are also darker, moving from edgeRed toward deepRed.
                    Color c = Color.Lerp(edgeRed, deepRed, a);
                    c.a = a;
                    // Row-major index y * w + x, the layout SetPixels expects.
                    px[y * w + x] = c;
                }
            }
            Texture2D tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            // Clamp keeps bilinear filtering from blending opposite edges into each other when the
            // texture is stretched.
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.SetPixels(px);
            tex.Apply();
            cachedBloodyVignetteTex = tex;
            return tex;
        }

        /// <summary>
        /// Drives one piece made by Spawn3DFxPart; its fields are set right after AddComponent,
        /// before Start runs.
        /// </summary>
        public class Fx3DPartMotion : MonoBehaviour
        {
            public Vector3 Velocity;
            public bool UseGravity;
            public float Life = 0.5f;
            public Color BaseColor = Color.white;
            public Vector3 BaseScale = Vector3.one;
            private float age;
            private Material mat;

            private void Start()
            {
                Renderer r = GetComponent<Renderer>();
                if (r != null)
                    mat = r.material;
            }

            private void Update()
            {
                float dt = Time.deltaTime;
                age += dt;
                // Checked before moving, so the piece is removed on the frame its life runs out.
                if (age >= Life)
                {
                    Destroy(gameObject);
                    return;
                }
                if (UseGravity)
                    Velocity += Vector3.down * 9.81f * dt;
                transform.position += Velocity * dt;
                // Full size and colour for the first 60% of life, then shrinking to 30% and fading
                // to clear by the end.
                float p = age / Life;
                // An ember with Life 0.38 at age 0.3: p ≈ 0.79, fade ≈ 0.53, scale ≈ 0.67 of
                // BaseScale and alpha at about half.
                float fade = p < 0.6f ? 1f : 1f - (p - 0.6f) / 0.4f;
                transform.localScale = BaseScale * Mathf.Lerp(0.3f, 1f, fade);
                if (mat != null)
                    mat.color = new Color(BaseColor.r, BaseColor.g, BaseColor.b, BaseColor.a * fade);
            }
        }

        /// <summary>
        /// Animates, then destroys, the ring built by SpawnShockwaveRing3D; Line must already hold
        /// Segments points.
        /// </summary>
        public class ShockwaveRing3DEffect : MonoBehaviour
        {
            public const int Segments = 48;
            public LineRenderer Line;
            public Color BaseColor = Color.white;
            public float MaxRadius = 3f;
            public float Duration = 0.3f;
            private float age;

            private void Update()
            {
                age += Time.deltaTime;
                if (age >= Duration)
                {
                    Destroy(gameObject);
                    return;
                }
                // Destroyed once age reaches Duration, so Apply only ever sees p below 1.
                Apply(age / Duration);
            }

            /// <summary>
            /// p runs 0..1 over the ring's life. The radius eases out (fast, then slowing) and the
            /// line thins and fades as it grows.
            /// </summary>
            public void Apply(float p)
            {
                if (Line == null)
                    return;
                // Ease-out: at p = 0.5 the ring is already at 0.75 of MaxRadius.
                float ease = 1f - (1f - p) * (1f - p);
                float radius = Mathf.Max(0.05f, MaxRadius * ease);
                for (int i = 0; i < Segments; i++)
                {
                    // With loop on, the last point joins the first, so angles stop one step short
                    // of 2π and no point repeats.
                    float th = (i / (float)Segments) * Mathf.PI * 2f;
                    Line.SetPosition(i, new Vector3(Mathf.Cos(th) * radius, 0f, Mathf.Sin(th) * radius));
                }
                // Width shrinks from 0.35 to 0.06, scaled by MaxRadius / 3 but not below half:
                // MaxRadius 6 starts at 0.70, MaxRadius 1 at 0.175.
                float width = Mathf.Lerp(0.35f, 0.06f, p) * Mathf.Max(0.5f, MaxRadius / 3f);
                Line.startWidth = width;
                Line.endWidth = width;
                // Alpha falls linearly to clear over the ring's life.
                Color c = new Color(BaseColor.r, BaseColor.g, BaseColor.b, BaseColor.a * (1f - p));
                Line.startColor = c;
                Line.endColor = c;
            }
        }
    }
}
