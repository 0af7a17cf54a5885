/*
 * Builds the first-person model for one weapon id as many small mesh parts under a new root
 * parented to the camera transform. It returns a CustomWeaponRig that records the poses plus the
 * transforms and renderers other code moves, hides or recolours. BuildModel first picks a resting
 * pose and an Ads pose, then one branch per id creates the parts. Most branches use AddHpPart and
 * AddPart; the raygun and needler use local lambdas instead. Moving pieces get their own empty
 * parent, recorded on the rig with its starting pose. A few branches also write to fields outside
 * the method, such as roundedTexCache and the pickaxe glint UV arrays.
 */
using BepInEx;
using UnityEngine;
using System;
using System.Collections.Generic;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        public static partial class CustomWeaponModels {
    /// <summary>
    /// Returns a rig for gunId whose Root is already placed under camParent, with gameShader passed
    /// to most parts as their shader or fallback. An id that matches no branch below still gets a
    /// root with the default pose from the first chain and no parts. The handgun branch can return
    /// early after building a cloned model; every other path ends at the single return at the
    /// bottom.
    /// </summary>
    public static CustomWeaponRig BuildModel(string gunId, Shader gameShader, Transform camParent) {
        CustomWeaponRig rig = new CustomWeaponRig();
        // The root is named from the id. SetParent with worldPositionStays false makes every local
        // position, rotation and scale set below count in camParent's space rather than in world
        // space.
        GameObject root = new GameObject("ReelboundCustomGun_" + gunId);
        root.transform.SetParent(camParent, false);
        // Rig.Root is assigned before any branch runs, so the rig owns the root even when a branch
        // adds nothing to it.
        rig.Root = root;
                // This first chain knows only three poses: minigun, golden_deagle and a default
                // for everything else. Many later branches (handgun, scuba_kit, raygun, needler
                // and others) overwrite the pose fields and the root transform. The rpg,
                // master_sword and harpoon_fish branches set no pose and keep the default.
                // hylian_shield replaces position and rotation but keeps the default scale of
                // 0.78.
                if (gunId == "minigun") {
                    // The Base pair is applied to the root right away. The Ads pair is only stored
                    // on the rig, and this method never applies it. Rotations are kept as Euler
                    // angles in degrees and converted with Quaternion.Euler when applied.
                    rig.BaseLocalPos = new Vector3(0.32f, -0.28f, 0.56f);
                    rig.BaseLocalRot = new Vector3(2f, -3f, 0f);
                    rig.AdsLocalPos = new Vector3(0.14f, -0.21f, 0.48f);
                    rig.AdsLocalRot = new Vector3(0.5f, -0.5f, 0f);
                    root.transform.localPosition = rig.BaseLocalPos;
                    root.transform.localRotation = Quaternion.Euler(rig.BaseLocalRot);
                    // Of the three poses in this chain, the minigun is the only one scaled above
                    // one, at 1.25. The deagle gets 0.92 and the default 0.78.
                    root.transform.localScale = Vector3.one * 1.25f;
                } else if (gunId == "golden_deagle") {
                    // The deagle's Ads pose puts it on the camera's centre line (x 0), 0.088 below
                    // the camera, with no rotation.
                    rig.BaseLocalPos = new Vector3(0.24f, -0.19f, 0.46f);
                    rig.BaseLocalRot = Vector3.zero;
                    rig.AdsLocalPos = new Vector3(0.0f, -0.088f, 0.38f);
                    rig.AdsLocalRot = new Vector3(0f, 0f, 0f);
                    root.transform.localPosition = rig.BaseLocalPos;
                    root.transform.localRotation = Quaternion.Euler(rig.BaseLocalRot);
                    root.transform.localScale = Vector3.one * 0.92f;
                } else {
                    // Default pose for every id not named above. These values stay in effect for
                    // any later branch that does not set its own, including ids with no branch at
                    // all.
                    rig.BaseLocalPos = new Vector3(0.3f, -0.18f, 0.54f);
                    rig.BaseLocalRot = new Vector3(1f, -3f, 0f);
                    rig.AdsLocalPos = new Vector3(0.066f, -0.066f, 0.33f);
                    rig.AdsLocalRot = new Vector3(0.0f, 0.0f, 0.0f);
                    root.transform.localPosition = rig.BaseLocalPos;
                    root.transform.localRotation = Quaternion.Euler(rig.BaseLocalRot);
                    root.transform.localScale = Vector3.one * 0.78f;
                }

        // Four shared tones used by the minigun, deagle and rpg parts below; branches that define
        // their own palettes do not touch them.
        Color dark = new Color(0.14f, 0.16f, 0.20f);
        Color gun = new Color(0.28f, 0.31f, 0.37f);
        Color steel = new Color(0.58f, 0.62f, 0.68f);
        Color brass = new Color(0.92f, 0.74f, 0.22f);
        // Minigun: the receiver parts hang straight off the root. The barrels have a long y scale
        // and are turned 90 degrees about x, and each barrel tip is offset only in z, so the
        // firing direction is the root's z. Pieces that move get an empty parent first, so the
        // whole group can be moved through one transform.
        if (gunId == "minigun") {
                    // ---- Motor housing and receiver ----
                    AddHpPart("TurbineCore", "cylinder", root.transform, new Vector3(0.0f, 0.0f, -0.08f), new Vector3(90f, 0f, 0f), new Vector3(0.195f, 0.19f, 0.195f), dark, "gunmetal", 0.78f, 0.58f, gameShader);
                    AddHpPart("MotorDriveRear", "cylinder", root.transform, new Vector3(0.0f, 0.01f, -0.27f), new Vector3(90f, 0f, 0f), new Vector3(0.155f, 0.035f, 0.155f), gun, "gunmetal", 0.82f, 0.62f, gameShader);
                    AddHpPart("MotorBackPlate", "cylinder", root.transform, new Vector3(0.0f, 0.01f, -0.31f), new Vector3(90f, 0f, 0f), new Vector3(0.11f, 0.015f, 0.11f), steel, "gunmetal", 0.9f, 0.75f, gameShader);
                    // Boxes are passed a zero rotation, so their scale axes line up with the root:
                    // x is width, y is height and z is length along the gun.
                    AddHpPart("UpperBreech", "beveled_box", root.transform, new Vector3(0.0f, 0.078f, -0.06f), Vector3.zero, new Vector3(0.12f, 0.075f, 0.28f), gun, "gunmetal", 0.75f, 0.55f, gameShader);
                    AddHpPart("TopPicatinny", "beveled_box", root.transform, new Vector3(0.0f, 0.118f, -0.06f), Vector3.zero, new Vector3(0.048f, 0.012f, 0.24f), dark, "gunmetal", 0.85f, 0.65f, gameShader);
                    // Six thin discs spaced 0.052 apart along z. ck 0 sits at -0.22 and ck 5 at
                    // -0.22 + 5 × 0.052 = 0.04, so the fins fill the motor section behind the
                    // collar at 0.12.
                    for (int ck = 0; ck < 6; ck++) {
                        AddHpPart("CoolingFin_" + ck, "cylinder", root.transform, new Vector3(0.0f, 0.0f, -0.22f + ck * 0.052f), new Vector3(90f, 0f, 0f), new Vector3(0.212f, 0.01f, 0.212f), steel, "gunmetal", 0.86f, 0.68f, gameShader);
                    }
                    // Four bolts on a circle of radius 0.095 at 45, 135, 225 and 315 degrees. For
                    // bt 0, cos and sin of 45 degrees times 0.095 give about (0.067, 0.067), so
                    // the bolts sit on the diagonals rather than on the axes.
                    for (int bt = 0; bt < 4; bt++) {
                        float a = (bt * 90f + 45f) * Mathf.Deg2Rad;
                        AddHpPart("ReceiverBolt_" + bt, "cylinder", root.transform, new Vector3(Mathf.Cos(a) * 0.095f, Mathf.Sin(a) * 0.095f, 0.11f), new Vector3(90f, 0f, 0f), new Vector3(0.018f, 0.025f, 0.018f), steel, "gunmetal", 0.9f, 0.75f, gameShader);
                    }
                    AddHpPart("MotorCollar", "cylinder", root.transform, new Vector3(0.0f, 0.01f, 0.12f), new Vector3(90f, 0f, 0f), new Vector3(0.158f, 0.065f, 0.158f), gun, "gunmetal", 0.82f, 0.62f, gameShader);
                    AddHpPart("PerforatedShroud", "cylinder", root.transform, new Vector3(0.0f, 0.01f, 0.23f), new Vector3(90f, 0f, 0f), new Vector3(0.148f, 0.075f, 0.148f), dark, "grip_knurl", 0.78f, 0.58f, gameShader);

                    // ---- Ejection port and ammo drum ----
                    GameObject eject = new GameObject("EjectPort");
                    eject.transform.SetParent(root.transform, false);
                    eject.transform.localPosition = new Vector3(0.105f, 0.02f, -0.04f);
                    // EjectPort is an empty marker with no visible part. It sits at x 0.105,
                    // slightly outside the housing centre at 0.092, near the housing's outer side.
                    rig.EjectPort = eject.transform;
                    AddHpPart("EjectHousing", "beveled_box", root.transform, new Vector3(0.092f, 0.020f, -0.040f), Vector3.zero, new Vector3(0.032f, 0.058f, 0.095f), new Color(0.06f, 0.07f, 0.09f), "gunmetal", 0.55f, 0.35f, gameShader);
                    AddHpPart("EjectDeflector", "beveled_box", root.transform, new Vector3(0.106f, 0.052f, -0.040f), new Vector3(0f, 0f, -28f), new Vector3(0.024f, 0.008f, 0.092f), gun, "gunmetal", 0.8f, 0.6f, gameShader);
                    // AddHpPart returns the created object, which is kept so the rim, hub, chute
                    // and belt rounds can be parented to the drum. Their positions and scales then
                    // count in the drum's own space, which is scaled by (0.178, 0.110, 0.178) and
                    // turned 90 degrees on z. That is why a rim scale of 1.07 means just wider
                    // than the drum itself.
                    GameObject ammoDrum = AddHpPart("AmmoDrum", "cylinder", root.transform, new Vector3(-0.155f, -0.090f, -0.090f), new Vector3(0f, 0f, 90f), new Vector3(0.178f, 0.110f, 0.178f), new Color(0.22f, 0.30f, 0.18f), "olive_steel", 0.45f, 0.40f, gameShader);
                    AddHpPart("DrumRimOuter", "cylinder", ammoDrum.transform, new Vector3(0.0f, 0.09f, 0.0f), Vector3.zero, new Vector3(1.07f, 0.15f, 1.07f), dark, "gunmetal", 0.78f, 0.55f, gameShader);
                    AddHpPart("DrumHubCap", "cylinder", ammoDrum.transform, new Vector3(0.0f, 0.10f, 0.0f), Vector3.zero, new Vector3(0.45f, 0.16f, 0.45f), gun, "gunmetal", 0.82f, 0.6f, gameShader);
                    AddHpPart("FeedChute", "beveled_box", ammoDrum.transform, new Vector3(0.070f, 0.060f, 0.020f), new Vector3(0f, 0f, -22f), new Vector3(0.095f, 0.045f, 0.080f), dark, "gunmetal", 0.82f, 0.62f, gameShader);
                    // Five rounds step outward in drum space: x = 0.050 + ch × 0.016 and y = 0.050
                    // + ch × 0.012, so ch 0 is at (0.050, 0.050) and ch 4 at (0.114, 0.098). As
                    // children of the drum they travel with it whenever the drum is moved as the
                    // reload part.
                    for (int ch = 0; ch < 5; ch++) {
                        AddHpPart("BeltRound_" + ch, "cylinder", ammoDrum.transform, new Vector3(0.050f + ch * 0.016f, 0.050f + ch * 0.012f, 0.020f), new Vector3(90f, 0f, 0f), new Vector3(0.014f, 0.032f, 0.014f), brass, "gold_engraved", 0.94f, 0.82f, gameShader);
                    }
                    // The drum and everything under it form the reload part. Its local position
                    // and rotation are captured right after creation, so code that moves it can
                    // restore exactly this pose.
                    rig.ReloadPart = ammoDrum.transform;
                    rig.ReloadPartOrigPos = ammoDrum.transform.localPosition;
                    rig.ReloadPartOrigRot = ammoDrum.transform.localRotation;

                    // ---- Carry handle and spade grips ----
                    AddHpPart("HandleTop", "cylinder", root.transform, new Vector3(0.0f, 0.172f, -0.020f), new Vector3(90f, 0f, 0f), new Vector3(0.034f, 0.135f, 0.034f), dark, "grip_knurl", 0.55f, 0.45f, gameShader);
                    AddHpPart("HandleFront", "beveled_box", root.transform, new Vector3(0.0f, 0.125f, 0.095f), new Vector3(-12f, 0f, 0f), new Vector3(0.030f, 0.095f, 0.030f), gun, "gunmetal", 0.72f, 0.55f, gameShader);
                    AddHpPart("HandleRear", "beveled_box", root.transform, new Vector3(0.0f, 0.125f, -0.135f), new Vector3(12f, 0f, 0f), new Vector3(0.030f, 0.095f, 0.030f), gun, "gunmetal", 0.72f, 0.55f, gameShader);
                    // The two spade grips differ only in the sign of x (±0.048). The trigger bar
                    // between them is centred at x 0, just behind them at z -0.290.
                    AddHpPart("SpadeGripL", "capsule", root.transform, new Vector3(-0.048f, -0.040f, -0.280f), new Vector3(-16f, 0f, 0f), new Vector3(0.026f, 0.068f, 0.036f), dark, "grip_knurl", 0.35f, 0.35f, gameShader);
                    AddHpPart("SpadeGripR", "capsule", root.transform, new Vector3(0.048f, -0.040f, -0.280f), new Vector3(-16f, 0f, 0f), new Vector3(0.026f, 0.068f, 0.036f), dark, "grip_knurl", 0.35f, 0.35f, gameShader);
                    AddHpPart("SpadeTriggerBar", "beveled_box", root.transform, new Vector3(0.0f, -0.020f, -0.290f), Vector3.zero, new Vector3(0.095f, 0.018f, 0.022f), steel, "gunmetal", 0.88f, 0.74f, gameShader);

                    // ---- Rotating six-barrel cluster ----
                    GameObject barrelCluster = new GameObject("BarrelCluster");
                    // The cluster is an empty parent in front of the receiver at z 0.46. Every
                    // barrel, tip, rod and clamp below is its child, so any rotation applied to
                    // BarrelCluster carries the whole six-barrel group with it.
                    barrelCluster.transform.SetParent(root.transform, false);
                    barrelCluster.transform.localPosition = new Vector3(0.0f, 0.010f, 0.46f);
                    rig.BarrelCluster = barrelCluster.transform;
                    // Six barrels at 60 degree steps on a 0.052 circle in cluster space: i 0 at
                    // (0.052, 0), i 1 at about (0.026, 0.045) and i 3 at (-0.052, 0). Each tip
                    // uses the same offset plus 0.370 in z, matching the barrel's length scale of
                    // 0.37.
                    for (int i = 0; i < 6; i++) {
                        float barAngle = i * 60f * Mathf.Deg2Rad;
                        Vector3 barPos = new Vector3(Mathf.Cos(barAngle) * 0.052f, Mathf.Sin(barAngle) * 0.052f, 0f);
                        GameObject barrel = AddHpPart("Barrel_" + i, "cylinder", barrelCluster.transform, barPos, new Vector3(90f, 0f, 0f), new Vector3(0.026f, 0.37f, 0.026f), gun, "gunmetal", 0.88f, 0.72f, gameShader);
                        Renderer barrelRenderer = barrel.GetComponent<Renderer>();
                        // Only barrels and tips go into HeatRenderers, giving 12 renderers when
                        // every part has one. The null checks skip a part without a renderer
                        // instead of adding a null entry.
                        if (barrelRenderer != null) rig.HeatRenderers.Add(barrelRenderer);
                        GameObject tip = AddHpPart("BarrelTip_" + i, "cylinder", barrelCluster.transform, barPos + new Vector3(0f, 0f, 0.370f), new Vector3(90f, 0f, 0f), new Vector3(0.032f, 0.022f, 0.032f), dark, "gunmetal", 0.88f, 0.72f, gameShader);
                        Renderer tipRenderer = tip.GetComponent<Renderer>();
                        if (tipRenderer != null) rig.HeatRenderers.Add(tipRenderer);
                    }
                    // The drive rod sits at the cluster origin, on the axis the barrels circle.
                    // The clamps are wider discs (0.142 to 0.148) wrapped around the 0.052 ring of
                    // barrels at z -0.220, -0.040, 0.140 and 0.300.
                    AddHpPart("CentralDriveRod", "cylinder", barrelCluster.transform, Vector3.zero, new Vector3(90f, 0f, 0f), new Vector3(0.032f, 0.350f, 0.032f), dark, "gunmetal", 0.85f, 0.65f, gameShader);
                    AddHpPart("RearClamp", "cylinder", barrelCluster.transform, new Vector3(0.0f, 0f, -0.220f), new Vector3(90f, 0f, 0f), new Vector3(0.144f, 0.024f, 0.144f), dark, "gunmetal", 0.82f, 0.62f, gameShader);
                    AddHpPart("MidClamp1", "cylinder", barrelCluster.transform, new Vector3(0.0f, 0f, -0.040f), new Vector3(90f, 0f, 0f), new Vector3(0.142f, 0.022f, 0.142f), steel, "gunmetal", 0.86f, 0.72f, gameShader);
                    AddHpPart("MidClamp2", "cylinder", barrelCluster.transform, new Vector3(0.0f, 0f, 0.140f), new Vector3(90f, 0f, 0f), new Vector3(0.142f, 0.022f, 0.142f), dark, "gunmetal", 0.84f, 0.65f, gameShader);
                    AddHpPart("MuzzleClamp", "cylinder", barrelCluster.transform, new Vector3(0.0f, 0f, 0.300f), new Vector3(90f, 0f, 0f), new Vector3(0.148f, 0.030f, 0.148f), brass, "gold_engraved", 0.92f, 0.82f, gameShader);

                    // ---- Muzzle flash ----
                    GameObject flash = new GameObject("MuzzleFlash");
                    // The flash is parented to the root, not to the cluster, so it does not follow
                    // the cluster's rotation. At z 0.88 it sits past the barrel tips, which end
                    // near 0.46 + 0.370 = 0.83.
                    flash.transform.SetParent(root.transform, false);
                    flash.transform.localPosition = new Vector3(0.0f, 0.010f, 0.88f);
                    // Two cubes crossed at +45 and -45 degrees on z form a four-pointed star.
                    // AddPart takes a Unity PrimitiveType and a flat colour instead of the named
                    // mesh and surface kind used by AddHpPart.
                    AddPart("FlashCross1", PrimitiveType.Cube, flash.transform, Vector3.zero, new Vector3(0f, 0f, 45f), new Vector3(0.26f, 0.055f, 0.18f), new Color(1f, 0.78f, 0.22f), gameShader);
                    AddPart("FlashCross2", PrimitiveType.Cube, flash.transform, Vector3.zero, new Vector3(0f, 0f, -45f), new Vector3(0.26f, 0.055f, 0.18f), new Color(1f, 0.85f, 0.35f), gameShader);
                    // The flash is built inactive and stays hidden until other code activates the
                    // object behind MuzzleFlash.
                    flash.SetActive(false);
                    rig.MuzzleFlash = flash.transform;
                } else if (gunId == "golden_deagle") {
                    Color gold = new Color(0.88f, 0.68f, 0.18f);
                    Color goldLight = new Color(0.96f, 0.80f, 0.32f);
                    Color goldDark = new Color(0.58f, 0.42f, 0.09f);
                    Color rib = new Color(0.09f, 0.10f, 0.12f);
                    Color sightDark = new Color(0.11f, 0.12f, 0.14f);
                    Color bore = new Color(0.04f, 0.04f, 0.05f);
                    Color safetyRed = new Color(0.88f, 0.12f, 0.10f);
                    // The barrel's top profile is three boxes: a core, a narrower upper deck, and
                    // two thin boxes tilted ±45 degrees at x ±0.0132 that fill the corners as
                    // chamfers. The slide below repeats the same cross-section at z -0.052, so the
                    // barrel and slide meet in one continuous top.
                    AddPart("BarrelLowerCore", PrimitiveType.Cube, root.transform, new Vector3(0.0f, 0.040f, 0.132f), Vector3.zero, new Vector3(0.040f, 0.032f, 0.208f), gold, gameShader);
                    AddPart("BarrelUpperDeck", PrimitiveType.Cube, root.transform, new Vector3(0.0f, 0.059f, 0.132f), Vector3.zero, new Vector3(0.024f, 0.010f, 0.206f), goldLight, gameShader);
                    AddPart("BarrelChamferL", PrimitiveType.Cube, root.transform, new Vector3(-0.0132f, 0.0572f, 0.132f), new Vector3(0f, 0f, 45f), new Vector3(0.0113f, 0.008f, 0.206f), gold, gameShader);
                    AddPart("BarrelChamferR", PrimitiveType.Cube, root.transform, new Vector3(0.0132f, 0.0572f, 0.132f), new Vector3(0f, 0f, -45f), new Vector3(0.0113f, 0.008f, 0.206f), gold, gameShader);
                    AddPart("MuzzleCrown", PrimitiveType.Cube, root.transform, new Vector3(0.0f, 0.042f, 0.235f), Vector3.zero, new Vector3(0.034f, 0.032f, 0.006f), goldDark, gameShader);
                    AddPart("BarrelBore", PrimitiveType.Cylinder, root.transform, new Vector3(0.0f, 0.045f, 0.238f), new Vector3(90f, 0f, 0f), new Vector3(0.017f, 0.004f, 0.017f), bore, gameShader);
                    AddPart("TopRailSlotBase", PrimitiveType.Cube, root.transform, new Vector3(0.0f, 0.0655f, 0.128f), Vector3.zero, new Vector3(0.019f, 0.003f, 0.172f), goldDark, gameShader);
                    // Nine lugs spaced 0.020 apart run from z 0.048 to 0.048 + 8 × 0.020 = 0.208.
                    // They sit on the slot base, whose 0.172 length centred at 0.128 covers 0.042
                    // to 0.214.
                    for (int i = 0; i < 9; i++) {
                        AddPart("TopRailLug_" + i, PrimitiveType.Cube, root.transform, new Vector3(0.0f, 0.067f, 0.048f + i * 0.020f), Vector3.zero, new Vector3(0.022f, 0.0055f, 0.011f), goldLight, gameShader);
                    }
                    AddPart("FrontSightBase", PrimitiveType.Cube, root.transform, new Vector3(0.0f, 0.0705f, 0.218f), Vector3.zero, new Vector3(0.007f, 0.007f, 0.018f), sightDark, gameShader);
                    AddPart("FrontSightBlade", PrimitiveType.Cube, root.transform, new Vector3(0.0f, 0.0755f, 0.220f), new Vector3(-18f, 0f, 0f), new Vector3(0.0055f, 0.009f, 0.011f), sightDark, gameShader);
                    AddPart("ChamberBlock", PrimitiveType.Cylinder, root.transform, new Vector3(0.0f, 0.044f, 0.015f), new Vector3(90f, 0f, 0f), new Vector3(0.024f, 0.018f, 0.024f), steel, gameShader);
                    // The slide group is an empty parent left at the root origin. SlideOrigPos is
                    // therefore the zero local position, and each slide piece's offset below is
                    // also its offset from the root.
                    GameObject deagleSlideGroup = new GameObject("DeagleSlideGroup");
                    deagleSlideGroup.transform.SetParent(root.transform, false);
                    rig.SlideTransform = deagleSlideGroup.transform;
                    rig.SlideOrigPos = deagleSlideGroup.transform.localPosition;
                    AddPart("SlideRearBody", PrimitiveType.Cube, deagleSlideGroup.transform, new Vector3(0.0f, 0.040f, -0.052f), Vector3.zero, new Vector3(0.040f, 0.032f, 0.106f), gold, gameShader);
                    AddPart("SlideRearTop", PrimitiveType.Cube, deagleSlideGroup.transform, new Vector3(0.0f, 0.059f, -0.052f), Vector3.zero, new Vector3(0.024f, 0.010f, 0.104f), goldLight, gameShader);
                    AddPart("SlideChamferL", PrimitiveType.Cube, deagleSlideGroup.transform, new Vector3(-0.0132f, 0.0572f, -0.052f), new Vector3(0f, 0f, 45f), new Vector3(0.0113f, 0.008f, 0.104f), gold, gameShader);
                    AddPart("SlideChamferR", PrimitiveType.Cube, deagleSlideGroup.transform, new Vector3(0.0132f, 0.0572f, -0.052f), new Vector3(0f, 0f, -45f), new Vector3(0.0113f, 0.008f, 0.104f), gold, gameShader);
                    AddPart("EjectionRailL", PrimitiveType.Cube, deagleSlideGroup.transform, new Vector3(-0.0175f, 0.035f, 0.015f), Vector3.zero, new Vector3(0.005f, 0.020f, 0.030f), gold, gameShader);
                    AddPart("EjectionRailR", PrimitiveType.Cube, deagleSlideGroup.transform, new Vector3(0.0175f, 0.035f, 0.015f), Vector3.zero, new Vector3(0.005f, 0.020f, 0.030f), gold, gameShader);
                    // Ten pairs of grooves run from z -0.088 to -0.088 + 9 × 0.0068 = -0.0268. One
                    // groove of each pair sits at x -0.0202 and the other at +0.0202, just outside
                    // the 0.040-wide slide body, and each is tilted 16 degrees on x.
                    for (int i = 0; i < 10; i++) {
                        float sx = -0.088f + i * 0.0068f;
                        AddPart("SerrationL_" + i, PrimitiveType.Cube, deagleSlideGroup.transform, new Vector3(-0.0202f, 0.040f, sx), new Vector3(16f, 0f, 0f), new Vector3(0.0016f, 0.025f, 0.0024f), goldDark, gameShader);
                        AddPart("SerrationR_" + i, PrimitiveType.Cube, deagleSlideGroup.transform, new Vector3(0.0202f, 0.040f, sx), new Vector3(16f, 0f, 0f), new Vector3(0.0016f, 0.025f, 0.0024f), goldDark, gameShader);
                    }
                    AddPart("SafetyScrewL", PrimitiveType.Cylinder, deagleSlideGroup.transform, new Vector3(-0.0215f, 0.048f, -0.088f), new Vector3(0f, 0f, 90f), new Vector3(0.012f, 0.0035f, 0.012f), goldLight, gameShader);
                    AddPart("SafetyScrewR", PrimitiveType.Cylinder, deagleSlideGroup.transform, new Vector3(0.0215f, 0.048f, -0.088f), new Vector3(0f, 0f, 90f), new Vector3(0.012f, 0.0035f, 0.012f), goldLight, gameShader);
                    AddPart("SafetyLeverL", PrimitiveType.Cube, deagleSlideGroup.transform, new Vector3(-0.0225f, 0.049f, -0.072f), new Vector3(-8f, 0f, 0f), new Vector3(0.004f, 0.007f, 0.024f), goldLight, gameShader);
                    AddPart("SafetyLeverR", PrimitiveType.Cube, deagleSlideGroup.transform, new Vector3(0.0225f, 0.049f, -0.072f), new Vector3(-8f, 0f, 0f), new Vector3(0.004f, 0.007f, 0.024f), goldLight, gameShader);
                    AddPart("SafetyDotL", PrimitiveType.Cube, deagleSlideGroup.transform, new Vector3(-0.0208f, 0.038f, -0.082f), Vector3.zero, new Vector3(0.0015f, 0.0028f, 0.0028f), safetyRed, gameShader);
                    AddPart("SafetyDotR", PrimitiveType.Cube, deagleSlideGroup.transform, new Vector3(0.0208f, 0.038f, -0.082f), Vector3.zero, new Vector3(0.0015f, 0.0028f, 0.0028f), safetyRed, gameShader);
                    AddPart("RearSightBase", PrimitiveType.Cube, deagleSlideGroup.transform, new Vector3(0.0f, 0.0665f, -0.092f), Vector3.zero, new Vector3(0.022f, 0.0055f, 0.016f), sightDark, gameShader);
                    AddPart("RearSightL", PrimitiveType.Cube, deagleSlideGroup.transform, new Vector3(-0.0078f, 0.0715f, -0.094f), new Vector3(14f, 0f, 0f), new Vector3(0.006f, 0.0085f, 0.011f), sightDark, gameShader);
                    AddPart("RearSightR", PrimitiveType.Cube, deagleSlideGroup.transform, new Vector3(0.0078f, 0.0715f, -0.094f), new Vector3(14f, 0f, 0f), new Vector3(0.006f, 0.0085f, 0.011f), sightDark, gameShader);
                    // From here the parts go back onto the root, not the slide group. The dust
                    // cover, beavertail, hammer, stops, pins and trigger guard therefore stay put
                    // when the slide group moves.
                    AddPart("FrameDustCover", PrimitiveType.Cube, root.transform, new Vector3(0f, 0.017f, 0.065f), Vector3.zero, new Vector3(0.038f, 0.018f, 0.33f), gold, gameShader);
                    AddPart("DustCoverTip", PrimitiveType.Cube, root.transform, new Vector3(0f, 0.020f, 0.231f), new Vector3(-22f, 0f, 0f), new Vector3(0.035f, 0.013f, 0.014f), gold, gameShader);
                    AddPart("Beavertail", PrimitiveType.Cube, root.transform, new Vector3(0f, 0.014f, -0.105f), new Vector3(-8f, 0f, 0f), new Vector3(0.028f, 0.013f, 0.046f), gold, gameShader);
                    AddPart("BeavertailTip", PrimitiveType.Cube, root.transform, new Vector3(0f, 0.016f, -0.128f), new Vector3(15f, 0f, 0f), new Vector3(0.020f, 0.008f, 0.014f), goldLight, gameShader);
                    AddPart("HammerBody", PrimitiveType.Cube, root.transform, new Vector3(0f, 0.034f, -0.109f), new Vector3(-32f, 0f, 0f), new Vector3(0.010f, 0.024f, 0.014f), goldLight, gameShader);
                    AddPart("HammerSpur", PrimitiveType.Cube, root.transform, new Vector3(0f, 0.044f, -0.118f), new Vector3(28f, 0f, 0f), new Vector3(0.009f, 0.007f, 0.014f), goldLight, gameShader);
                    AddPart("SlideStopL", PrimitiveType.Cube, root.transform, new Vector3(-0.0208f, 0.011f, -0.035f), Vector3.zero, new Vector3(0.004f, 0.007f, 0.044f), goldLight, gameShader);
                    AddPart("SlideStopR", PrimitiveType.Cube, root.transform, new Vector3(0.0208f, 0.011f, -0.035f), Vector3.zero, new Vector3(0.004f, 0.007f, 0.044f), goldLight, gameShader);
                    AddPart("FramePinFrontL", PrimitiveType.Cylinder, root.transform, new Vector3(-0.0195f, 0.017f, 0.006f), new Vector3(0f, 0f, 90f), new Vector3(0.0085f, 0.002f, 0.0085f), goldDark, gameShader);
                    AddPart("FramePinFrontR", PrimitiveType.Cylinder, root.transform, new Vector3(0.0195f, 0.017f, 0.006f), new Vector3(0f, 0f, 90f), new Vector3(0.0085f, 0.002f, 0.0085f), goldDark, gameShader);
                    AddPart("FramePinRearL", PrimitiveType.Cylinder, root.transform, new Vector3(-0.0195f, -0.015f, -0.032f), new Vector3(0f, 0f, 90f), new Vector3(0.0085f, 0.002f, 0.0085f), goldDark, gameShader);
                    AddPart("FramePinRearR", PrimitiveType.Cylinder, root.transform, new Vector3(0.0195f, -0.015f, -0.032f), new Vector3(0f, 0f, 90f), new Vector3(0.0085f, 0.002f, 0.0085f), goldDark, gameShader);
                    AddPart("TriggerGuardFront", PrimitiveType.Cube, root.transform, new Vector3(0f, -0.016f, 0.034f), Vector3.zero, new Vector3(0.016f, 0.042f, 0.006f), gold, gameShader);
                    AddPart("TriggerGuardBottom", PrimitiveType.Cube, root.transform, new Vector3(0f, -0.035f, 0.006f), Vector3.zero, new Vector3(0.016f, 0.006f, 0.060f), gold, gameShader);
                    AddPart("TriggerGuardRear", PrimitiveType.Cube, root.transform, new Vector3(0f, -0.012f, -0.024f), Vector3.zero, new Vector3(0.018f, 0.046f, 0.010f), gold, gameShader);
                    AddPart("FrameWebBridge", PrimitiveType.Cube, root.transform, new Vector3(0f, -0.001f, -0.044f), Vector3.zero, new Vector3(0.036f, 0.024f, 0.056f), gold, gameShader);
                    AddPart("TriggerUpper", PrimitiveType.Cube, root.transform, new Vector3(0f, -0.010f, 0.010f), new Vector3(28f, 0f, 0f), new Vector3(0.007f, 0.018f, 0.007f), goldLight, gameShader);
                    AddPart("TriggerLower", PrimitiveType.Cube, root.transform, new Vector3(0f, -0.023f, 0.006f), new Vector3(-22f, 0f, 0f), new Vector3(0.007f, 0.016f, 0.007f), goldLight, gameShader);
                    // The grip has its own parent at (0, 0.012, -0.064) with identity rotation.
                    // Grip pieces are placed relative to it, so moving or tilting this single
                    // transform carries the grip panels, screws and magazine together.
                    GameObject deagleGripRoot = new GameObject("DeagleGripRoot");
                    deagleGripRoot.transform.SetParent(root.transform, false);
                    deagleGripRoot.transform.localPosition = new Vector3(0f, 0.012f, -0.064f);
                    deagleGripRoot.transform.localRotation = Quaternion.identity;
                    AddPart("GripFrameCore", PrimitiveType.Cube, deagleGripRoot.transform, new Vector3(0f, -0.056f, 0f), Vector3.zero, new Vector3(0.038f, 0.112f, 0.060f), gold, gameShader);
                    AddPart("WrapGripPanel", PrimitiveType.Cube, deagleGripRoot.transform, new Vector3(0f, -0.053f, -0.004f), Vector3.zero, new Vector3(0.043f, 0.102f, 0.054f), rib, gameShader);
                    AddPart("GripMagwellRim", PrimitiveType.Cube, deagleGripRoot.transform, new Vector3(0f, -0.110f, 0f), Vector3.zero, new Vector3(0.042f, 0.007f, 0.064f), goldLight, gameShader);
                    AddPart("GripScrewL", PrimitiveType.Cylinder, deagleGripRoot.transform, new Vector3(-0.022f, -0.088f, -0.018f), new Vector3(0f, 0f, 90f), new Vector3(0.007f, 0.002f, 0.007f), goldDark, gameShader);
                    AddPart("GripScrewR", PrimitiveType.Cylinder, deagleGripRoot.transform, new Vector3(0.022f, -0.088f, -0.018f), new Vector3(0f, 0f, 90f), new Vector3(0.007f, 0.002f, 0.007f), goldDark, gameShader);
                    // The magazine is a child of the grip root, and MagBase is a child of the
                    // magazine, so the base's numbers count in the magazine's scaled space. Its y
                    // of -0.525 × 0.106 ≈ -0.056 lands just past the magazine's half height of
                    // 0.053. Its width of 1.24 × 0.028 ≈ 0.035 by 1.24 × 0.040 ≈ 0.050 makes it
                    // overhang the magazine body.
                    GameObject deagleMag = AddPart("DeagleMag", PrimitiveType.Cube, deagleGripRoot.transform, new Vector3(0f, -0.058f, 0f), Vector3.zero, new Vector3(0.028f, 0.106f, 0.040f), dark, gameShader);
                    AddPart("MagBase", PrimitiveType.Cube, deagleMag.transform, new Vector3(0f, -0.525f, 0f), Vector3.zero, new Vector3(1.24f, 0.075f, 1.24f), sightDark, gameShader);
                    // The magazine with its base plate is the reload part. Its starting pose is
                    // read back from the transform after AddPart placed it, so the stored position
                    // is relative to the grip root, not the gun root.
                    rig.ReloadPart = deagleMag.transform;
                    rig.ReloadPartOrigPos = deagleMag.transform.localPosition;
                    rig.ReloadPartOrigRot = deagleMag.transform.localRotation;
                } else if (gunId == "rpg") {
                    Color olive = new Color(0.24f, 0.34f, 0.19f);
                    Color wood = new Color(0.48f, 0.27f, 0.13f);
                    Color warhead = new Color(0.86f, 0.18f, 0.14f);
                    AddHpPart("LaunchTube", "cylinder", root.transform, new Vector3(0.0f, 0.03f, 0.02f), new Vector3(90f, 0f, 0f), new Vector3(0.092f, 0.44f, 0.092f), olive, "olive_steel", 0.45f, 0.40f, gameShader);
                    // VenturiCone and RocketBody use authored meshes with zero rotation and unit
                    // scale, so their shape and size come from the mesh; only their position is
                    // chosen here.
                    AddHpPart("VenturiCone", "rpg_venturi_hp", root.transform, new Vector3(0.0f, 0.03f, -0.46f), Vector3.zero, Vector3.one, dark, "gunmetal", 0.78f, 0.55f, gameShader);
                    AddHpPart("MuzzleRing", "cylinder", root.transform, new Vector3(0.0f, 0.03f, 0.45f), new Vector3(90f, 0f, 0f), new Vector3(0.108f, 0.026f, 0.108f), dark, "gunmetal", 0.78f, 0.55f, gameShader);
                    AddHpPart("BlastCollar", "cylinder", root.transform, new Vector3(0.0f, 0.03f, 0.41f), new Vector3(90f, 0f, 0f), new Vector3(0.118f, 0.012f, 0.118f), gun, "gunmetal", 0.8f, 0.55f, gameShader);
                    AddHpPart("HeatGuard", "cylinder", root.transform, new Vector3(0.0f, 0.03f, -0.10f), new Vector3(90f, 0f, 0f), new Vector3(0.110f, 0.165f, 0.110f), wood, "wood_grain", 0.08f, 0.32f, gameShader);
                    // Four wooden staves sit around the heat guard at 90 degree steps on a 0.056
                    // radius, centred on the tube axis at y 0.03. st 0 is at (0.056, 0.03), st 1
                    // at (0, 0.086), st 2 at (-0.056, 0.03) and st 3 at (0, -0.026). Each box is
                    // also turned st × 90 degrees on z, so its thin 0.012 side always points out
                    // from the tube.
                    for (int st = 0; st < 4; st++) {
                        float angle = st * 90f * Mathf.Deg2Rad;
                        AddHpPart("HeatStave_" + st, "beveled_box", root.transform, new Vector3(Mathf.Cos(angle) * 0.056f, 0.03f + Mathf.Sin(angle) * 0.056f, -0.10f), new Vector3(0f, 0f, st * 90f), new Vector3(0.012f, 0.032f, 0.31f), new Color(0.36f, 0.19f, 0.08f), "wood_grain", 0.06f, 0.28f, gameShader);
                    }
                    AddHpPart("BandRear", "cylinder", root.transform, new Vector3(0.0f, 0.03f, -0.25f), new Vector3(90f, 0f, 0f), new Vector3(0.118f, 0.016f, 0.118f), dark, "gunmetal", 0.82f, 0.6f, gameShader);
                    AddHpPart("BandMid", "cylinder", root.transform, new Vector3(0.0f, 0.03f, -0.1f), new Vector3(90f, 0f, 0f), new Vector3(0.118f, 0.014f, 0.118f), dark, "gunmetal", 0.82f, 0.6f, gameShader);
                    AddHpPart("BandFront", "cylinder", root.transform, new Vector3(0.0f, 0.03f, 0.05f), new Vector3(90f, 0f, 0f), new Vector3(0.118f, 0.016f, 0.118f), dark, "gunmetal", 0.82f, 0.6f, gameShader);
                    AddHpPart("ScopeBracket", "beveled_box", root.transform, new Vector3(-0.06f, 0.06f, 0.14f), Vector3.zero, new Vector3(0.042f, 0.042f, 0.088f), dark, "gunmetal", 0.72f, 0.55f, gameShader);
                    AddHpPart("ScopeTube", "cylinder", root.transform, new Vector3(-0.085f, 0.085f, 0.15f), new Vector3(90f, 0f, 0f), new Vector3(0.046f, 0.115f, 0.046f), gun, "gunmetal", 0.78f, 0.62f, gameShader);
                    AddHpPart("ScopeBellFront", "cylinder", root.transform, new Vector3(-0.085f, 0.085f, 0.25f), new Vector3(90f, 0f, 0f), new Vector3(0.056f, 0.022f, 0.056f), dark, "gunmetal", 0.78f, 0.62f, gameShader);
                    AddHpPart("ScopeEyecup", "cylinder", root.transform, new Vector3(-0.085f, 0.085f, 0.015f), new Vector3(90f, 0f, 0f), new Vector3(0.052f, 0.024f, 0.052f), new Color(0.08f, 0.09f, 0.10f), "grip_knurl", 0.15f, 0.25f, gameShader);
                    AddHpPart("ScopeTurretTop", "cylinder", root.transform, new Vector3(-0.085f, 0.115f, 0.14f), Vector3.zero, new Vector3(0.020f, 0.014f, 0.020f), brass, "gold_engraved", 0.85f, 0.7f, gameShader);
                    AddHpPart("ScopeTurretSide", "cylinder", root.transform, new Vector3(-0.115f, 0.085f, 0.14f), new Vector3(0f, 0f, 90f), new Vector3(0.020f, 0.014f, 0.020f), brass, "gold_engraved", 0.85f, 0.7f, gameShader);
                    // The lens colour carries an alpha of 0.34, but the material it starts with is
                    // not set up for blending, so the block below switches that material to alpha
                    // blending.
                    GameObject scopeLens = AddPart("ScopeLens", PrimitiveType.Cylinder, root.transform, new Vector3(-0.085f, 0.085f, 0.038f), new Vector3(90f, 0f, 0f), new Vector3(0.038f, 0.004f, 0.038f), new Color(0.28f, 0.82f, 0.98f, 0.34f), gameShader);
                    Renderer scopeLensRenderer = scopeLens.GetComponent<Renderer>();
                    // Reading renderer.material gives this renderer its own material instance, so
                    // the changes below do not reach any other part. Each property is written only
                    // if the shader has it, so the same code runs on shaders with or without these
                    // fields. The keyword and render queue are applied either way.
                    if (scopeLensRenderer != null && scopeLensRenderer.material != null) {
                        Material targetScopeGlass = scopeLensRenderer.material;
                        // _Surface 1 selects the transparent surface type, SrcAlpha and
                        // OneMinusSrcAlpha give ordinary alpha blending, and turning _ZWrite off
                        // stops the glass from hiding parts drawn after it.
                        if (targetScopeGlass.HasProperty("_Surface")) targetScopeGlass.SetFloat("_Surface", 1f);
                        if (targetScopeGlass.HasProperty("_Blend")) targetScopeGlass.SetFloat("_Blend", 0f);
                        if (targetScopeGlass.HasProperty("_SrcBlend")) targetScopeGlass.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                        if (targetScopeGlass.HasProperty("_DstBlend")) targetScopeGlass.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                        if (targetScopeGlass.HasProperty("_ZWrite")) targetScopeGlass.SetInt("_ZWrite", 0);
                        targetScopeGlass.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
                        // Queue 3000 is Unity's Transparent queue, so the lens is drawn after the
                        // opaque parts behind it.
                        targetScopeGlass.renderQueue = 3000;
                        if (targetScopeGlass.HasProperty("_Smoothness")) targetScopeGlass.SetFloat("_Smoothness", 0.98f);
                        if (targetScopeGlass.HasProperty("_Metallic")) targetScopeGlass.SetFloat("_Metallic", 0.15f);
                    }
                    AddHpPart("TriggerHousing", "beveled_box", root.transform, new Vector3(0.0f, -0.024f, 0.12f), Vector3.zero, new Vector3(0.034f, 0.032f, 0.095f), dark, "gunmetal", 0.75f, 0.55f, gameShader);
                    AddHpPart("Trigger", "capsule", root.transform, new Vector3(0.0f, -0.044f, 0.140f), new Vector3(18f, 0f, 0f), new Vector3(0.010f, 0.018f, 0.012f), steel, "gunmetal", 0.88f, 0.75f, gameShader);
                    AddHpPart("GripFront", "beveled_box", root.transform, new Vector3(0.0f, -0.072f, 0.115f), new Vector3(12f, 0f, 0f), new Vector3(0.036f, 0.110f, 0.044f), wood, "wood_grain", 0.08f, 0.32f, gameShader);
                    AddHpPart("GripRear", "beveled_box", root.transform, new Vector3(0.0f, -0.062f, -0.060f), new Vector3(-12f, 0f, 0f), new Vector3(0.034f, 0.095f, 0.040f), wood, "wood_grain", 0.08f, 0.32f, gameShader);
                    AddHpPart("IronSightFront", "beveled_box", root.transform, new Vector3(0.0f, 0.110f, 0.370f), Vector3.zero, new Vector3(0.016f, 0.056f, 0.018f), dark, "gunmetal", 0.78f, 0.55f, gameShader);
                    AddHpPart("IronSightRear", "beveled_box", root.transform, new Vector3(0.0f, 0.102f, 0.060f), Vector3.zero, new Vector3(0.024f, 0.038f, 0.014f), dark, "gunmetal", 0.78f, 0.55f, gameShader);

                    // The warhead group sits just past the muzzle ring at z 0.51. Its parts are
                    // placed relative to this parent, so moving ReloadPart carries the shaft,
                    // body, stripe, nose, tip and fins together.
                    GameObject warheadRoot = new GameObject("LoadedWarhead");
                    warheadRoot.transform.SetParent(root.transform, false);
                    warheadRoot.transform.localPosition = new Vector3(0.0f, 0.03f, 0.51f);
                    AddHpPart("BoosterShaft", "cylinder", warheadRoot.transform, new Vector3(0.0f, 0.0f, -0.040f), new Vector3(90f, 0f, 0f), new Vector3(0.075f, 0.075f, 0.075f), gun, "gunmetal", 0.8f, 0.55f, gameShader);
                    AddHpPart("RocketBody", "rpg_warhead_hp", warheadRoot.transform, Vector3.zero, Vector3.zero, Vector3.one, olive, "olive_steel", 0.45f, 0.40f, gameShader);
                    AddHpPart("RocketStripe", "cylinder", warheadRoot.transform, new Vector3(0.0f, 0.0f, 0.062f), new Vector3(90f, 0f, 0f), new Vector3(0.143f, 0.012f, 0.143f), brass, "gold_engraved", 0.9f, 0.8f, gameShader);
                    AddHpPart("RocketNose", "sphere", warheadRoot.transform, new Vector3(0.0f, 0.0f, 0.145f), Vector3.zero, new Vector3(0.110f, 0.110f, 0.185f), warhead, "olive_steel", 0.38f, 0.55f, gameShader);
                    AddHpPart("CopperConeTip", "cylinder", warheadRoot.transform, new Vector3(0.0f, 0.0f, 0.228f), new Vector3(90f, 0f, 0f), new Vector3(0.036f, 0.028f, 0.036f), brass, "gold_engraved", 0.92f, 0.82f, gameShader);
                    // Four fin boxes are all centred on the rocket axis at z -0.070 and rotated 0,
                    // 45, 90 and 135 degrees on z, fanning out in 45 degree steps.
                    for (int fi = 0; fi < 4; fi++) {
                        AddHpPart("RocketFin_" + fi, "beveled_box", warheadRoot.transform, new Vector3(0.0f, 0.0f, -0.070f), new Vector3(0f, 0f, fi * 45f), new Vector3(0.120f, 0.006f, 0.055f), dark, "gunmetal", 0.78f, 0.55f, gameShader);
                    }
                    rig.ReloadPart = warheadRoot.transform;
                    rig.ReloadPartOrigPos = warheadRoot.transform.localPosition;
                    rig.ReloadPartOrigRot = warheadRoot.transform.localRotation;
                } else if (gunId == "handgun") {
                    rig.BaseLocalPos = new Vector3(0.24f, -0.17f, 0.46f);
                    rig.BaseLocalRot = new Vector3(1f, -3f, 0f);
                    rig.AdsLocalPos = new Vector3(0.0f, -0.085f, 0.38f);
                    rig.AdsLocalRot = Vector3.zero;
                    root.transform.localPosition = rig.BaseLocalPos;
                    root.transform.localRotation = Quaternion.Euler(rig.BaseLocalRot);
                    root.transform.localScale = Vector3.one * 0.96f;
                    // The clone routine receives the already posed root and the rig. A true result
                    // returns the rig at once, so nothing after this line, including the muzzle
                    // marker and the left hand, is built in that case.
                    if (TryBuildVanillaClonedHandgun(root.transform, rig)) return rig;
                    Color white = new Color(0.96f, 0.97f, 1.00f);
                    Color paleFinger = new Color(0.87f, 0.90f, 0.95f);
                    Color curl = new Color(0.76f, 0.80f, 0.88f);
                    Color logoWhite = new Color(1.0f, 1.0f, 1.0f);
                    // The hand parts pass null as the surface kind and 0 as the first of the two
                    // trailing numbers. The weapon parts elsewhere pass a named surface such as
                    // gunmetal.
                    AddHpPart("PalmSculpt", "handgun_palm_hp", root.transform, Vector3.zero, new Vector3(0f, 3f, -6f), Vector3.one, white, null, 0f, 0.06f, gameShader);
                    AddHpPart("ThenarThumbPad", "sphere", root.transform, new Vector3(-0.026f, 0.006f, 0.008f), new Vector3(0f, 0f, 18f), new Vector3(0.052f, 0.064f, 0.084f), paleFinger, null, 0f, 0.06f, gameShader);
                    AddHpPart("PalmHeelPad", "sphere", root.transform, new Vector3(0.020f, -0.024f, -0.016f), new Vector3(10f, 0f, -15f), new Vector3(0.044f, 0.046f, 0.082f), paleFinger, null, 0f, 0.06f, gameShader);
                    // Four knuckles step down and slightly back: yK = 0.030 - i × 0.021 and zK =
                    // 0.050 - i × 0.006. So i 0 sits at y 0.030, z 0.050 and i 3 at y -0.033, z
                    // 0.032, while x creeps from 0.006 to 0.015.
                    for (int i = 0; i < 4; i++) {
                        float yK = 0.030f - i * 0.021f;
                        float zK = 0.050f - i * 0.006f;
                        AddHpPart("Knuckle_" + i, "sphere", root.transform, new Vector3(0.006f + i * 0.003f, yK, zK), Vector3.zero, new Vector3(0.030f, 0.026f, 0.030f), white, null, 0f, 0.06f, gameShader);
                    }
                    // The index finger runs straight along z as alternating capsules and joint
                    // spheres, each segment a little thinner than the last. The nail sphere is
                    // raised to y 0.041 on top of the last segment at z 0.232.
                    AddHpPart("IdxSeg1", "capsule", root.transform, new Vector3(0.000f, 0.032f, 0.090f), new Vector3(90f, 0f, 0f), new Vector3(0.027f, 0.042f, 0.026f), white, null, 0f, 0.06f, gameShader);
                    AddHpPart("IdxJoint1", "sphere", root.transform, new Vector3(0.000f, 0.033f, 0.128f), Vector3.zero, new Vector3(0.027f, 0.026f, 0.025f), paleFinger, null, 0f, 0.06f, gameShader);
                    AddHpPart("IdxSeg2", "capsule", root.transform, new Vector3(0.000f, 0.032f, 0.162f), new Vector3(90f, 0f, 0f), new Vector3(0.024f, 0.038f, 0.024f), white, null, 0f, 0.06f, gameShader);
                    AddHpPart("IdxJoint2", "sphere", root.transform, new Vector3(0.000f, 0.033f, 0.196f), Vector3.zero, new Vector3(0.023f, 0.022f, 0.021f), paleFinger, null, 0f, 0.06f, gameShader);
                    AddHpPart("IdxSeg3", "capsule", root.transform, new Vector3(0.000f, 0.032f, 0.222f), new Vector3(90f, 0f, 0f), new Vector3(0.021f, 0.030f, 0.020f), white, null, 0f, 0.06f, gameShader);
                    AddHpPart("IdxNail", "sphere", root.transform, new Vector3(0.000f, 0.041f, 0.232f), Vector3.zero, new Vector3(0.015f, 0.006f, 0.020f), logoWhite, null, 0f, 0.20f, gameShader);
                    AddHpPart("ThumbSeg1", "capsule", root.transform, new Vector3(-0.026f, 0.050f, 0.012f), new Vector3(-22f, 8f, 16f), new Vector3(0.030f, 0.034f, 0.030f), white, null, 0f, 0.06f, gameShader);
                    AddHpPart("ThumbJoint", "sphere", root.transform, new Vector3(-0.030f, 0.078f, 0.002f), Vector3.zero, new Vector3(0.029f, 0.028f, 0.029f), paleFinger, null, 0f, 0.06f, gameShader);
                    AddHpPart("ThumbSeg2", "capsule", root.transform, new Vector3(-0.028f, 0.104f, -0.006f), new Vector3(-10f, 6f, 8f), new Vector3(0.025f, 0.030f, 0.024f), white, null, 0f, 0.06f, gameShader);
                    AddHpPart("ThumbNail", "sphere", root.transform, new Vector3(-0.028f, 0.114f, -0.015f), new Vector3(-12f, 0f, 0f), new Vector3(0.016f, 0.018f, 0.006f), logoWhite, null, 0f, 0.20f, gameShader);
                    // Per-finger height and thickness for the three curled fingers, indexed
                    // together. f 0 is the top finger at y 0.004 and 0.024 thick; f 2 is the
                    // lowest at y -0.046 and 0.019 thick.
                    float[] yC = new float[]{0.004f, -0.022f, -0.046f};
                    float[] dC = new float[]{0.024f, 0.022f, 0.019f};
                    // Each curled finger has a first segment tilted 55 degrees, a joint sphere at
                    // 0.95 of the finger's thickness, and a second segment turned 86 degrees on z.
                    // Each finger also steps 0.006 back in z. For f 1 the three pieces sit at y
                    // -0.022, -0.030 and -0.034 and at z 0.064, 0.074 and 0.046.
                    for (int f = 0; f < 3; f++) {
                        AddHpPart("CurlSeg1_" + f, "capsule", root.transform, new Vector3(0.016f, yC[f], 0.070f - f * 0.006f), new Vector3(55f, 0f, -12f), new Vector3(dC[f], 0.028f, dC[f]), paleFinger, null, 0f, 0.06f, gameShader);
                        AddHpPart("CurlJoint_" + f, "sphere", root.transform, new Vector3(0.010f, yC[f] - 0.008f, 0.080f - f * 0.006f), Vector3.zero, new Vector3(dC[f] * 0.95f, dC[f] * 0.95f, dC[f] * 0.95f), white, null, 0f, 0.06f, gameShader);
                        AddHpPart("CurlSeg2_" + f, "capsule", root.transform, new Vector3(0.002f, yC[f] - 0.012f, 0.052f - f * 0.006f), new Vector3(0f, 0f, 86f), new Vector3(dC[f] * 0.9f, 0.026f, dC[f] * 0.9f), curl, null, 0f, 0.06f, gameShader);
                    }
                    // The handgun's MuzzleFlash is an empty marker at z 0.248, just past the index
                    // nail at 0.232; it has no visible parts.
                    GameObject muzzle = new GameObject("HandgunMuzzle");
                    muzzle.transform.SetParent(root.transform, false);
                    muzzle.transform.localPosition = new Vector3(0.0f, 0.032f, 0.248f);
                    rig.MuzzleFlash = muzzle.transform;

                    // Hidden left rubbing hand, used as the reload part.
                    GameObject rubHand = new GameObject("LeftRubHand");
                    // The left hand is its own group, placed to the left at x -0.14. It is
                    // switched off below, so as the reload part it stays hidden until other code
                    // activates it.
                    rubHand.transform.SetParent(root.transform, false);
                    rubHand.transform.localPosition = new Vector3(-0.14f, -0.02f, 0.03f);
                    // A scale of -1 on x mirrors the palm mesh into a left hand. The rotation is
                    // also roughly reversed compared with PalmSculpt: y -4 and z 6 against 3 and
                    // -6.
                    AddHpPart("L_Palm", "handgun_palm_hp", rubHand.transform, Vector3.zero, new Vector3(0f, -4f, 6f), new Vector3(-1f, 1f, 1f), white, null, 0f, 0.06f, gameShader);
                    AddHpPart("L_Thumb", "capsule", rubHand.transform, new Vector3(0.028f, 0.040f, 0.010f), new Vector3(-18f, -8f, -18f), new Vector3(0.026f, 0.042f, 0.026f), white, null, 0f, 0.06f, gameShader);
                    rubHand.SetActive(false);
                    rig.ReloadPart = rubHand.transform;
                    rig.ReloadPartOrigPos = rubHand.transform.localPosition;
                } else if (gunId == "scuba_kit") {
                    rig.BaseLocalPos = new Vector3(0.0f, -0.040f, 0.420f);
                    rig.BaseLocalRot = new Vector3(8f, 155f, 0f);
                    rig.AdsLocalPos = rig.BaseLocalPos;
                    rig.AdsLocalRot = rig.BaseLocalRot;
                    root.transform.localPosition = rig.BaseLocalPos;
                    root.transform.localRotation = Quaternion.Euler(rig.BaseLocalRot);
                    root.transform.localScale = Vector3.one;
                    BuildWearableScubaModel(root.transform, true, false);

                } else {
                    // The remaining ids are handled by a second chain nested in this else; an id
                    // that matches none of its branches gets no parts. The raygun uses two local
                    // helpers instead of AddHpPart, a texture factory and a part factory. Every
                    // part gets its own material, and any part that is neither glowing nor
                    // transparent also gets one of four procedural textures chosen from its name
                    // and colour.
                    if (gunId == "raygun") {
                        rig.BaseLocalPos = new Vector3(0.24f, -0.18f, 0.48f);
                        rig.BaseLocalRot = new Vector3(1f, -3f, 0f);
                        rig.AdsLocalPos = new Vector3(0.0f, -0.119f, 0.44f);
                        rig.AdsLocalRot = new Vector3(0.0f, 0.0f, 0.0f);
                        root.transform.localPosition = rig.BaseLocalPos;
                        root.transform.localRotation = Quaternion.Euler(rig.BaseLocalRot);
                        root.transform.localScale = Vector3.one * 0.90f;
                        Color redXyston = new Color(0.84f, 0.11f, 0.12f);
                        Color redXystonDark = new Color(0.56f, 0.07f, 0.08f);
                        Color redXystonHighlight = new Color(0.84f, 0.87f, 0.92f);
                        Color redXystonBox = new Color(0.26f, 0.28f, 0.33f);
                        Color energyGreen = new Color(0.20f, 1.00f, 0.36f);
                        Color plasmaGlass = new Color(0.70f, 0.96f, 0.82f, 0.34f);
                        Color rifleShell = new Color(0.16f, 0.17f, 0.20f);
                        Color goldTrim = new Color(0.86f, 0.68f, 0.22f);
        // Every visual uses an authored high-poly mesh with a cached procedural surface texture.
                Shader garShader = GetColoredShader() ?? gameShader;
                Shader transSh = Shader.Find("Sprites/Default") ?? garShader;
                // Returns a 64 by 64 texture for one of four kinds and caches it in
                // roundedTexCache under a key made from the kind, so building the raygun again
                // reuses the same textures. The null test also catches entries whose texture was
                // destroyed, since a destroyed Unity object compares equal to null. Such entries
                // are rebuilt and overwritten.
                Func<int, Texture2D> getRgTex = (tKind) => {
                    string key = "rg_surf_tex_" + tKind;
                    if (roundedTexCache.ContainsKey(key) && roundedTexCache[key] != null) return roundedTexCache[key];
                    int s = 64;
                    // RGBA32 with mipmaps off. Pixels are gathered into one array and uploaded
                    // once at the end.
                    Texture2D t = new Texture2D(s, s, TextureFormat.RGBA32, false);
                    Color[] px = new Color[s * s];
                    for (int y = 0; y < s; y++) {
                        for (int x = 0; x < s; x++) {
                            // Soft variation from integer noise to avoid expensive Mathf calls
                            int hash = ((x * 37 + y * 91 + tKind * 17) & 31);
                            float noise = (hash - 15) * 0.0045f;

                            if (tKind == 0) { // Rounded Shell
                                // Kind 0 darkens rows 0 and 31 and columns 0 and 32 to 0.72. Every
                                // other pixel gets 0.95, plus 0.03 on every third row or minus
                                // 0.02 on the others, plus noise, clamped to 0..1. In the example,
                                // y 3 is a third row, so shade = 0.95 + 0.03 - 0.0225 = 0.9575.
                                // Green and blue are 0.94 of that, which gives a faint warm tint.
                                bool isSeam = (y == 0 || y == 31 || x == 0 || x == 32);
                                float shade = isSeam ? 0.72f : Mathf.Clamp01(0.95f + ((y % 3 == 0 ? 0.03f : -0.02f)) + noise);
                                px[y * s + x] = new Color(shade, shade * 0.94f, shade * 0.94f, 1f);
                            } else if (tKind == 1) { // Chrome
                                // Kind 1 alternates rows: even rows start at 0.97 and odd rows at
                                // 0.88 before noise. Blue is scaled by 1.02 for a slightly cool
                                // tone.
                                float shade = Mathf.Clamp01(0.92f + ((y % 2 == 0 ? 0.05f : -0.04f)) + noise);
                                px[y * s + x] = new Color(shade, shade, shade * 1.02f, 1f);
                            } else if (tKind == 2) { // Grip
                                int dotX = (x + y) % 8;
                                int dotY = (x - y + 64) % 8;
                                bool isDot = (dotX == 0 || dotY == 0);
                                float shade = isDot ? 0.62f : Mathf.Clamp01(0.98f + noise);
                                px[y * s + x] = new Color(shade, shade, shade, 1f);
                            } else { // Hazard (Black & Yellow stripe)
                                // Kind 3 splits the texture into diagonal bands 8 pixels wide,
                                // counted by (x + y) / 8. Even bands take the near-black colour
                                // and odd bands the yellow one.
                                bool isYellow = (((x + y) / 8) % 2 == 0);
                                px[y * s + x] = isYellow ? new Color(0.10f, 0.10f, 0.11f, 1f) : new Color(0.98f, 0.80f, 0.12f, 1f);
                            }
                        }
                    }
                    // Repeat wrap lets materials tile the texture, and Apply after SetPixels
                    // uploads the pixel array to the GPU. The finished texture is stored under its
                    // key before it is returned.
                    t.wrapMode = TextureWrapMode.Repeat;
                    t.filterMode = FilterMode.Bilinear;
                    t.SetPixels(px);
                    t.Apply();
                    roundedTexCache[key] = t;
                    return t;
                };

                // Builds one raygun part and always parents it to the root. Sphere, capsule and
                // cylinder meshes come from GetPirateHighPolyMesh and every other kind from
                // GetMeteorHighPolyMesh; then the part gets a fresh material. The last two flags
                // mark emissive and transparent parts. Callers that want the part under another
                // parent reparent the returned object afterwards.
                Func<string, string, Vector3, Vector3, Vector3, Color, float, float, bool, bool, GameObject> mRG = (
                    pName, mKind, lPos, lRot, lScale, col, met, smo, em, trans) => {
                        GameObject part = new GameObject(pName);
                        part.transform.SetParent(root.transform, false);
                        part.transform.localPosition = lPos;
                        part.transform.localRotation = Quaternion.Euler(lRot);
                        part.transform.localScale = lScale;
                        MeshFilter filter = part.AddComponent<MeshFilter>();
                        filter.sharedMesh = (mKind == "sphere" || mKind == "capsule" || mKind == "cylinder") ? GetPirateHighPolyMesh(mKind) : GetMeteorHighPolyMesh(mKind);
                        MeshRenderer renderer = part.AddComponent<MeshRenderer>();
                        // Transparent parts get the transparent shader and everything else the
                        // coloured one. Because each part gets a new material, changing one part's
                        // colour later never changes another's.
                        Material m = new Material(trans ? transSh : garShader);
                        // Emissive parts have their base colour scaled to 85, 90 and 85 percent
                        // with alpha forced to 1; the full colour is kept for the emission below.
                        // For energyGreen (0.20, 1.00, 0.36) this gives (0.17, 0.90, 0.306).
                        Color c = em ? new Color(col.r * 0.85f, col.g * 0.90f, col.b * 0.85f, 1f) : col;
                        m.color = c;
                        // The colour goes through m.color and also into _BaseColor and _Color
                        // where the shader has them, so it shows under either property name.
                        if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", c);
                        if (m.HasProperty("_Color")) m.SetColor("_Color", c);

                        // Only opaque, non-emissive parts get a texture. A name containing Hazard
                        // picks kind 3, and otherwise a name containing Grip picks kind 2. Failing
                        // both, a colour with red above 0.5 and green below 0.25 gets the shell
                        // texture 0 and anything else gets chrome 1. So RG_UpperShell in redXyston
                        // (0.84, 0.11) gets 0, RG_HingePin in redXystonHighlight gets 1,
                        // RG_GripBack gets 2 whatever its colour, and the white RG_SideHazard
                        // strips get 3.
                        if (!trans && !em) {
                            int texKind = pName.Contains("Hazard") ? 3 : (pName.Contains("Grip") ? 2 : ((col.r > 0.5f && col.g < 0.25f) ? 0 : 1));
                            Texture2D tex = getRgTex(texKind);
                            m.mainTexture = tex;
                            if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex);
                        }

                        // Metallic and smoothness are skipped for transparent parts, which keep
                        // the transparent shader's own settings.
                        if (!trans) {
                            if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", met);
                            if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smo);
                        }

                        // The emission setup sits in an empty catch, so a shader that rejects the
                        // keyword or colour still yields a part. The emission colour is a quarter
                        // of the undimmed colour.
                        if (em) {
                            try { m.EnableKeyword("_EMISSION"); m.SetColor("_EmissionColor", col * 0.25f); } catch { }
                        }
                        renderer.material = m;
                        // Every part this helper makes has shadow casting off.
                        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                        return part;
                };

                // ==========================================
                // UPPER SHELL AND FRAME
                // ==========================================
                mRG("RG_UpperShell", "beveled_box", new Vector3(0f, 0.042f, -0.048f), Vector3.zero, new Vector3(0.116f, 0.082f, 0.220f), redXyston, 0.42f, 0.46f, false, false);
                mRG("RG_UpperCowl", "beveled_box", new Vector3(0f, 0.088f, -0.052f), Vector3.zero, new Vector3(0.088f, 0.026f, 0.195f), redXystonDark, 0.45f, 0.44f, false, false);
                mRG("RG_RearBevel", "beveled_box", new Vector3(0f, 0.042f, -0.165f), new Vector3(12f, 0f, 0f), new Vector3(0.098f, 0.068f, 0.036f), redXystonDark, 0.45f, 0.44f, false, false);
                mRG("RG_LowerFrame", "beveled_box", new Vector3(0f, -0.008f, -0.035f), Vector3.zero, new Vector3(0.102f, 0.048f, 0.215f), redXystonDark, 0.45f, 0.46f, false, false);

                // Barrel hinge joint and top latch
                mRG("RG_HingePin", "cylinder", new Vector3(0f, 0.002f, 0.068f), new Vector3(0f, 0f, 90f), new Vector3(0.036f, 0.066f, 0.036f), redXystonHighlight, 0.88f, 0.65f, false, false);
                mRG("RG_Latch", "beveled_box", new Vector3(0f, 0.102f, -0.015f), Vector3.zero, new Vector3(0.056f, 0.022f, 0.045f), redXystonHighlight, 0.86f, 0.62f, false, false);

                // Side louvered gas vents
                for (int s = -1; s <= 1; s += 2) {
                    // s takes -1 and then 1, mirroring each side piece in x, so names end in _-1
                    // and _1. With sx = ±0.062, the plate sits at ±0.062, the recess and hazard
                    // strip 0.004 further out at ±0.066, and the louvers and rivets 0.008 out at
                    // ±0.070.
                    float sx = s * 0.062f;
                    mRG("RG_SidePlate_" + s, "beveled_box", new Vector3(sx, 0.036f, -0.042f), Vector3.zero, new Vector3(0.018f, 0.046f, 0.175f), redXystonHighlight, 0.86f, 0.60f, false, false);
                    mRG("RG_SideRecess_" + s, "beveled_box", new Vector3(sx + s * 0.004f, 0.036f, -0.042f), Vector3.zero, new Vector3(0.014f, 0.024f, 0.135f), redXystonBox, 0.72f, 0.48f, false, false);
                    mRG("RG_SideHazard_" + s, "beveled_box", new Vector3(sx + s * 0.004f, 0.014f, -0.042f), Vector3.zero, new Vector3(0.014f, 0.010f, 0.155f), Color.white, 0.35f, 0.50f, false, false);

                    // Four louvers 0.030 apart run from z -0.088 to 0.002, tilted 12 degrees on z
                    // with the side's sign so the two sides mirror each other.
                    for (int v = 0; v < 4; v++) {
                        mRG("RG_Louver_" + s + "_" + v, "beveled_box", new Vector3(sx + s * 0.008f, 0.036f, -0.088f + v * 0.030f), new Vector3(0f, 0f, s * 12f), new Vector3(0.008f, 0.018f, 0.014f), goldTrim, 0.85f, 0.58f, false, false);
                    }
                    // Three rivets 0.062 apart sit at z -0.105, -0.043 and 0.019 along the upper
                    // edge at y 0.054.
                    for (int r = 0; r < 3; r++) {
                        mRG("RG_Rivet_" + s + "_" + r, "beveled_box", new Vector3(sx + s * 0.008f, 0.054f, -0.105f + r * 0.062f), Vector3.zero, new Vector3(0.009f, 0.009f, 0.009f), goldTrim, 0.88f, 0.60f, false, false);
                    }
                    // Each conduit takes s for its x position and for its yaw of s × -8 degrees on
                    // y, so the two conduits are angled as mirror images.
                    mRG("RG_Conduit_" + s, "beveled_box", new Vector3(s * 0.058f, 0.018f, 0.055f), new Vector3(4f, s * -8f, 0f), new Vector3(0.014f, 0.016f, 0.115f), goldTrim, 0.86f, 0.58f, false, false);
                }

                // Battery base and removable cell pack
                mRG("RG_BatteryBase", "beveled_box", new Vector3(0f, 0.092f, -0.120f), new Vector3(-8f, 0f, 0f), new Vector3(0.088f, 0.032f, 0.105f), redXystonBox, 0.75f, 0.52f, false, false);
                mRG("RG_BatHazard_L", "beveled_box", new Vector3(-0.045f, 0.098f, -0.120f), new Vector3(-8f, 0f, 0f), new Vector3(0.008f, 0.014f, 0.102f), Color.white, 0.35f, 0.48f, false, false);
                mRG("RG_BatHazard_R", "beveled_box", new Vector3(0.045f, 0.098f, -0.120f), new Vector3(-8f, 0f, 0f), new Vector3(0.008f, 0.014f, 0.102f), Color.white, 0.35f, 0.48f, false, false);

                // The pack group sits at the root origin with identity rotation, which lets the
                // reload pose be stored directly as zero and identity instead of read back from
                // the transform.
                GameObject packRoot = new GameObject("RG_BatteryPack");
                packRoot.transform.SetParent(root.transform, false);
                packRoot.transform.localPosition = Vector3.zero;
                packRoot.transform.localRotation = Quaternion.identity;
                rig.ReloadPart = packRoot.transform;
                rig.ReloadPartOrigPos = Vector3.zero;
                rig.ReloadPartOrigRot = Quaternion.identity;

                // g is -1 and then 1, giving two cells at x ±0.022. Each cell part is made on the
                // root and then moved into the pack with worldPositionStays true. Because the pack
                // has an identity local pose, the parts keep the local numbers they were created
                // with. The glass sleeve is slightly larger than the glowing core and transparent,
                // so the core shows through it.
                for (int g = -1; g <= 1; g += 2) {
                    float gx = g * 0.022f;
                    mRG("RG_115Core_" + g, "cylinder", new Vector3(gx, 0.114f, -0.125f), new Vector3(82f, 0f, 0f), new Vector3(0.026f, 0.038f, 0.026f), energyGreen, 0.10f, 0.92f, true, false).transform.SetParent(packRoot.transform, true);
                    mRG("RG_115Glass_" + g, "cylinder", new Vector3(gx, 0.114f, -0.125f), new Vector3(82f, 0f, 0f), new Vector3(0.034f, 0.040f, 0.034f), plasmaGlass, 0.10f, 0.95f, false, true).transform.SetParent(packRoot.transform, true);
                    mRG("RG_CellCapF_" + g, "cylinder", new Vector3(gx, 0.118f, -0.086f), new Vector3(82f, 0f, 0f), new Vector3(0.036f, 0.008f, 0.036f), redXystonHighlight, 0.90f, 0.84f, false, false).transform.SetParent(packRoot.transform, true);
                    mRG("RG_CellCapR_" + g, "cylinder", new Vector3(gx, 0.110f, -0.164f), new Vector3(82f, 0f, 0f), new Vector3(0.036f, 0.008f, 0.036f), redXystonHighlight, 0.90f, 0.84f, false, false).transform.SetParent(packRoot.transform, true);
                }

                // The housing, nub and screen stay on the root, not the pack, so they remain in
                // place when the pack is moved.
                mRG("RG_BatHousing", "beveled_box", new Vector3(0f, 0.044f, -0.188f), Vector3.zero, new Vector3(0.072f, 0.044f, 0.012f), redXystonHighlight, 0.88f, 0.82f, false, false);
                mRG("RG_BatNub", "beveled_box", new Vector3(0.039f, 0.044f, -0.189f), Vector3.zero, new Vector3(0.009f, 0.020f, 0.010f), redXystonHighlight, 0.9f, 0.84f, false, false);
                mRG("RG_BatScreen", "beveled_box", new Vector3(0f, 0.044f, -0.194f), Vector3.zero, new Vector3(0.062f, 0.032f, 0.005f), new Color(0.04f, 0.06f, 0.07f), 0.10f, 0.90f, false, false);

                // The number of bars follows the raygun's entry in standaloneMaxAmmo, raised to at
                // least 1, or 20 when the dictionary has no raygun key.
                int ammoSegments = standaloneMaxAmmo.ContainsKey("raygun") ? Mathf.Max(1, standaloneMaxAmmo["raygun"]) : 20;
                float trackWidth = 0.056f;
                // The 0.056 track is split into equal slots, and each bar takes 68 percent of its
                // slot, leaving a gap. With 20 segments each slot is 0.0028 wide and each bar
                // 0.001904.
                float segWidth = trackWidth / (float)ammoSegments;
                float segSpacing = segWidth * 0.68f;
                for (int i = 0; i < ammoSegments; i++) {
                    // Bars are centred in their slots: posX = -0.028 + 0.0028 × (i + 0.5), so with
                    // 20 segments i 0 is at -0.0266 and i 19 at 0.0266. They enter RaygunBatBars
                    // from left to right, so list index i is bar i. The bars stay on the root, not
                    // the pack.
                    float posX = -trackWidth * 0.5f + segWidth * (i + 0.5f);
                    GameObject segObj = mRG("RG_BatSeg_" + i, "beveled_box", new Vector3(posX, 0.044f, -0.198f), Vector3.zero, new Vector3(segSpacing, 0.024f, 0.004f), energyGreen, 0.10f, 0.90f, true, false);
                    Renderer batRend = segObj.GetComponent<Renderer>();
                    if (batRend != null) rig.RaygunBatBars.Add(batRend);
                }

                mRG("RG_SightMount", "beveled_box", new Vector3(0f, 0.106f, 0.022f), new Vector3(-16f, 0f, 0f), new Vector3(0.020f, 0.044f, 0.086f), redXyston, 0.45f, 0.48f, false, false);
                // The sight ring, its transparent dark hole and the glowing dot sit 0.001 apart in
                // z (-0.020, -0.021, -0.022), so each layer lies just in front of the previous one
                // instead of sharing its plane.
                mRG("RG_SightRing", "cylinder", new Vector3(0f, 0.132f, -0.020f), new Vector3(90f, 0f, 0f), new Vector3(0.044f, 0.008f, 0.044f), redXystonBox, 0.82f, 0.6f, false, false);
                mRG("RG_SightHole", "cylinder", new Vector3(0f, 0.132f, -0.021f), new Vector3(90f, 0f, 0f), new Vector3(0.030f, 0.009f, 0.030f), new Color(0.06f, 0.16f, 0.08f, 0.45f), 0.10f, 0.90f, false, true);
                mRG("RG_SightDot", "sphere", new Vector3(0f, 0.132f, -0.022f), Vector3.zero, new Vector3(0.008f, 0.008f, 0.008f), energyGreen, 0.10f, 0.95f, true, false);

                // ==========================================
                // BARREL BREAK HINGE PIVOT
                // ==========================================
                GameObject breakPivot = new GameObject("RG_BarrelBreakPivot");
                // An empty pivot at the hinge pin's position with no rotation. It is stored as
                // BarrelBreakPivot, so every barrel part moved under it turns about the hinge when
                // the pivot rotates.
                breakPivot.transform.SetParent(root.transform, false);
                breakPivot.transform.localPosition = new Vector3(0f, 0.002f, 0.068f);
                breakPivot.transform.localRotation = Quaternion.identity;
                rig.BarrelBreakPivot = breakPivot.transform;

                // Barrel parts are made on the root and reparented with worldPositionStays true,
                // so they keep their place and their new local positions become offsets from the
                // hinge. RG_Barrel, created at (0, 0.030, 0.115), ends up at (0, 0.028, 0.047)
                // under the pivot.
                mRG("RG_Barrel", "raygun_barrel", new Vector3(0f, 0.030f, 0.115f), Vector3.zero, new Vector3(0.96f, 0.96f, 0.96f), redXystonHighlight, 0.88f, 0.65f, false, false).transform.SetParent(breakPivot.transform, true);
                mRG("RG_InnerPlasma", "cylinder", new Vector3(0f, 0.030f, 0.210f), new Vector3(90f, 0f, 0f), new Vector3(0.084f, 0.120f, 0.084f), energyGreen, 0.10f, 0.90f, true, false).transform.SetParent(breakPivot.transform, true);

                // 6 stacked fins with collars
                float[] fwZ = new float[]{0.090f, 0.135f, 0.180f, 0.225f, 0.270f, 0.315f};
                // fwZ and fwS are indexed together. The fins step 0.045 forward from z 0.090 to
                // 0.315 while shrinking from 0.162 to 0.088 across, so the barrel tapers toward
                // the dish.
                float[] fwS = new float[]{0.162f, 0.146f, 0.130f, 0.116f, 0.102f, 0.088f};
                for (int fi = 0; fi < 6; fi++) {
                    // Fin 3 is the only glowing fin: energyGreen, emissive and so untextured, with
                    // metallic 0.15 and smoothness 0.9. The others alternate between redXyston on
                    // even indexes, which get the shell texture, and redXystonHighlight on odd
                    // ones, which get chrome.
                    bool isCenterGlow = (fi == 3);
                    Color finCol = isCenterGlow ? energyGreen : (fi % 2 == 0 ? redXyston : redXystonHighlight);
                    float fMet = isCenterGlow ? 0.15f : 0.65f;
                    float fSmo = isCenterGlow ? 0.9f : 0.55f;
                    mRG("RG_Fin_" + fi, "cylinder", new Vector3(0f, 0.030f, fwZ[fi]), new Vector3(90f, 0f, 0f), new Vector3(fwS[fi], 0.010f, fwS[fi]), finCol, fMet, fSmo, isCenterGlow, false).transform.SetParent(breakPivot.transform, true);
                    // Each collar sits 0.013 in front of its fin at 84 percent of the fin's width.
                    // For fin 0 that is z 0.103 and 0.162 × 0.84 ≈ 0.136 across.
                    mRG("RG_Collar_" + fi, "cylinder", new Vector3(0f, 0.030f, fwZ[fi] + 0.013f), new Vector3(90f, 0f, 0f), new Vector3(fwS[fi] * 0.84f, 0.007f, fwS[fi] * 0.84f), redXystonBox, 0.82f, 0.56f, false, false).transform.SetParent(breakPivot.transform, true);
                }

                // Emitter dish
                mRG("RG_DishBack", "cylinder", new Vector3(0f, 0.030f, 0.412f), new Vector3(90f, 0f, 0f), new Vector3(0.092f, 0.014f, 0.092f), redXystonBox, 0.82f, 0.6f, false, false).transform.SetParent(breakPivot.transform, true);
                mRG("RG_DishOuter", "cylinder", new Vector3(0f, 0.030f, 0.426f), new Vector3(90f, 0f, 0f), new Vector3(0.142f, 0.010f, 0.142f), redXyston, 0.48f, 0.52f, false, false).transform.SetParent(breakPivot.transform, true);
                mRG("RG_DishRim", "cylinder", new Vector3(0f, 0.030f, 0.434f), new Vector3(90f, 0f, 0f), new Vector3(0.122f, 0.008f, 0.122f), redXystonHighlight, 0.9f, 0.7f, false, false).transform.SetParent(breakPivot.transform, true);

                // Bright central emitter ball (acts as muzzle)
                GameObject emitterTip = mRG("RG_Emitter", "sphere", new Vector3(0f, 0.030f, 0.442f), Vector3.zero, new Vector3(0.048f, 0.048f, 0.048f), energyGreen, 0.10f, 0.95f, true, false);
                emitterTip.transform.SetParent(breakPivot.transform, true);

                // Triple radial edge prongs
                for (int p = 0; p < 3; p++) {
                    // Three prongs 120 degrees apart start at the top: p 0 at 90 degrees gives (0,
                    // 0.078), p 1 at 210 degrees about (-0.042, 0.006), and p 2 at 330 degrees
                    // about (0.042, 0.006). All lie on a 0.048 circle around the barrel axis at y
                    // 0.030. The z rotation of angleDeg - 90 (0, 120, 240) turns each prong to
                    // match its place on the circle.
                    float angle = (p * 120f + 90f) * Mathf.Deg2Rad;
                    float angleDeg = p * 120f + 90f;
                    mRG("RG_Prong_" + p, "beveled_box", new Vector3(Mathf.Cos(angle) * 0.048f, 0.030f + Mathf.Sin(angle) * 0.048f, 0.456f), new Vector3(0f, 0f, angleDeg - 90f), new Vector3(0.010f, 0.028f, 0.044f), redXystonHighlight, 0.88f, 0.62f, false, false).transform.SetParent(breakPivot.transform, true);
                }


                // ==========================================
                // GRIP, GUARD, AND TRIGGER
                // ==========================================
                mRG("RG_Grip", "beveled_box", new Vector3(0f, -0.092f, -0.132f), new Vector3(22f, 0f, 0f), new Vector3(0.058f, 0.145f, 0.074f), rifleShell, 0.25f, 0.35f, false, false);
                mRG("RG_GripBack", "beveled_box", new Vector3(0f, -0.090f, -0.164f), new Vector3(22f, 0f, 0f), new Vector3(0.044f, 0.136f, 0.022f), redXystonBox, 0.55f, 0.42f, false, false);
                mRG("RG_GripPommel", "beveled_box", new Vector3(0f, -0.164f, -0.162f), new Vector3(22f, 0f, 0f), new Vector3(0.066f, 0.020f, 0.082f), redXystonHighlight, 0.86f, 0.6f, false, false);
                // Each of the three ribs steps 0.028 down and 0.011 back from the one before,
                // following the grip's slant.
                for (int r = 0; r < 3; r++) {
                    mRG("RG_GripRib_" + r, "beveled_box", new Vector3(0f, -0.062f - r * 0.028f, -0.095f - r * 0.011f), new Vector3(22f, 0f, 0f), new Vector3(0.056f, 0.012f, 0.018f), redXystonBox, 0.6f, 0.5f, false, false);
                }

                // Thin protective forward guard
                mRG("RG_GuardBot", "beveled_box", new Vector3(0f, -0.056f, -0.042f), Vector3.zero, new Vector3(0.022f, 0.014f, 0.098f), redXystonHighlight, 0.86f, 0.78f, false, false);
                mRG("RG_GuardFront", "beveled_box", new Vector3(0f, -0.034f, 0.004f), new Vector3(-18f, 0f, 0f), new Vector3(0.022f, 0.048f, 0.014f), redXystonHighlight, 0.86f, 0.78f, false, false);
                
                // Trigger behind guard
                mRG("RG_Trigger", "beveled_box", new Vector3(0f, -0.030f, -0.048f), new Vector3(24f, 0f, 0f), new Vector3(0.012f, 0.028f, 0.014f), goldTrim, 0.88f, 0.78f, false, false);

                rig.MuzzleFlash = emitterTip.transform;
    } else if (gunId == "needler") {
        // Needler: organic carapace with a cluster of socketed crystal needles
            rig.BaseLocalPos = new Vector3(0.28f, -0.27f, 0.50f);
            // Needler pose: its Ads pose stays off to the right at x 0.16 rather than on the
            // centre line, and is turned -2 degrees on y.
            rig.BaseLocalRot = new Vector3(1f, -3f, 0f);
            rig.AdsLocalPos = new Vector3(0.16f, -0.21f, 0.48f);
            rig.AdsLocalRot = new Vector3(0.0f, -2.0f, 0.0f);
            root.transform.localPosition = rig.BaseLocalPos;
            root.transform.localRotation = Quaternion.Euler(rig.BaseLocalRot);
            root.transform.localScale = Vector3.one * 0.78f;

            Color lightOrchid = new Color(0.42f, 0.20f, 0.48f);
            Color richPurple = new Color(0.22f, 0.11f, 0.28f);
            Color metalViolet = new Color(0.58f, 0.30f, 0.68f);
            Color plastiSteel = new Color(0.44f, 0.50f, 0.62f);
            Color darkSteel = new Color(0.14f, 0.15f, 0.19f);
            Color neonPink = new Color(1.0f, 0.38f, 0.94f);

            Shader garShader = GetColoredShader() ?? gameShader;
            // Part factory for the needler, like the raygun's but with no texture or transparency
            // options. It always uses the coloured shader, writes the colour to m.color,
            // _BaseColor and _Color, and sets metallic and smoothness whenever the shader has
            // them. Every part starts as a root child with its own material and no shadows.
            Func<string, string, Vector3, Vector3, Vector3, Color, float, float, bool, GameObject> mND = (pName, mKind, lPos, lRot, lScale, col, met, smo, em) => {
                GameObject part = new GameObject(pName);
                part.transform.SetParent(root.transform, false);
                part.transform.localPosition = lPos;
                part.transform.localRotation = Quaternion.Euler(lRot);
                part.transform.localScale = lScale;
                MeshFilter filter = part.AddComponent<MeshFilter>();
                filter.sharedMesh = (mKind == "sphere" || mKind == "capsule" || mKind == "cylinder") ? GetPirateHighPolyMesh(mKind) : GetMeteorHighPolyMesh(mKind);
                MeshRenderer renderer = part.AddComponent<MeshRenderer>();
                Material m = new Material(garShader);
                m.color = col;
                if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", col);
                if (m.HasProperty("_Color")) m.SetColor("_Color", col);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", met);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smo);
                if (em) {
                    try { m.EnableKeyword("_EMISSION"); m.SetColor("_EmissionColor", col * 0.25f); } catch { }
                }
                renderer.material = m;
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                return part;
            };

            // Body pod (organic carapace)
            GameObject carapace = mND("ND_Carapace", "needler_shroud_hp", new Vector3(0f, 0.060f, -0.040f), new Vector3(-10f, 0f, 0f), new Vector3(1.12f, 1.18f, 1.08f), lightOrchid, 0.65f, 0.68f, false);
            mND("ND_Trim", "needler_shroud_hp", new Vector3(0f, 0.082f, -0.050f), new Vector3(-10f, 0f, 0f), new Vector3(0.82f, 0.88f, 0.94f), metalViolet, 0.72f, 0.72f, false);
            mND("ND_RearVent", "cylinder", new Vector3(0f, 0.068f, -0.210f), new Vector3(82f, 0f, 0f), new Vector3(0.050f, 0.090f, 0.050f), darkSteel, 0.60f, 0.50f, false);
            mND("ND_RearCap", "sphere", new Vector3(0f, 0.044f, -0.265f), new Vector3(-10f, 0f, 0f), new Vector3(0.118f, 0.086f, 0.060f), lightOrchid, 0.65f, 0.68f, false);
            mND("ND_RearLowerCap", "sphere", new Vector3(0f, -0.012f, -0.215f), new Vector3(12f, 0f, 0f), new Vector3(0.092f, 0.072f, 0.115f), richPurple, 0.50f, 0.60f, false);
            mND("ND_SpineCore", "sphere", new Vector3(0f, 0.088f, -0.020f), Vector3.zero, new Vector3(0.105f, 0.060f, 0.25f), richPurple, 0.50f, 0.60f, false);

            // Glowing magenta emission vents
            for (int v = 0; v < 3; v++) {
                mND("ND_Vent_" + v, "capsule", new Vector3(0f, 0.135f, -0.080f + v * 0.038f), new Vector3(0f, 0f, 90f), new Vector3(0.013f, 0.052f, 0.013f), neonPink, 0.20f, 0.85f, true);
            }

            // Hinged jaws
            rig.TopJaw = mND("ND_TopJaw", "needler_jaw_hp", new Vector3(0f, 0.040f, 0.100f), new Vector3(8f, 0f, 0f), Vector3.one, plastiSteel, 0.78f, 0.72f, false).transform;
            rig.BotJaw = mND("ND_BotJaw", "needler_jaw_hp", new Vector3(0f, -0.036f, 0.100f), new Vector3(-8f, 0f, 180f), Vector3.one, plastiSteel, 0.78f, 0.72f, false).transform;
            mND("ND_MuzzleHub", "sphere", new Vector3(0f, 0.004f, 0.120f), Vector3.zero, new Vector3(0.100f, 0.090f, 0.115f), plastiSteel, 0.78f, 0.72f, false);
            mND("ND_Barrel", "cylinder", new Vector3(0f, 0.004f, 0.195f), new Vector3(90f, 0f, 0f), new Vector3(0.040f, 0.115f, 0.040f), darkSteel, 0.70f, 0.60f, false);
            mND("ND_Core", "capsule", new Vector3(0f, 0.004f, 0.165f), new Vector3(90f, 0f, 0f), new Vector3(0.052f, 0.062f, 0.052f), neonPink, 0.10f, 0.90f, true);
            // ND_MuzzleExit is an empty marker 0.165 past the barrel centre (z 0.360 against
            // 0.195). It becomes MuzzleFlash at the end of the branch.
            GameObject needlerTip = new GameObject("ND_MuzzleExit");
            needlerTip.transform.SetParent(root.transform, false);
            needlerTip.transform.localPosition = new Vector3(0f, 0.004f, 0.360f);

            // Grip and guard
            mND("ND_Grip", "capsule", new Vector3(0f, -0.045f, -0.020f), new Vector3(14f, 0f, 0f), new Vector3(0.065f, 0.110f, 0.078f), richPurple, 0.40f, 0.55f, false);
            mND("ND_Guard", "needler_guard_hp", new Vector3(0f, -0.035f, -0.010f), Vector3.zero, new Vector3(1.04f, 1.04f, 1.02f), richPurple, 0.50f, 0.60f, false);
            mND("ND_GuardTrim", "needler_guard_hp", new Vector3(0f, -0.028f, -0.010f), Vector3.zero, new Vector3(0.80f, 0.68f, 0.92f), metalViolet, 0.70f, 0.70f, false);

            // Crystal needle cluster on sockets along the carapace
            GameObject nCluster = new GameObject("ND_CrystalCluster");
            // The cluster group sits at the root origin with identity rotation and collects only
            // the crystals. It is stored as both CrystalCluster and the reload part, with zero and
            // identity as its starting pose.
            nCluster.transform.SetParent(root.transform, false);
            nCluster.transform.localPosition = Vector3.zero;
            nCluster.transform.localRotation = Quaternion.identity;
            rig.CrystalCluster = nCluster.transform;
            rig.ReloadPart = nCluster.transform;
            rig.ReloadPartOrigPos = Vector3.zero;
            rig.ReloadPartOrigRot = Quaternion.identity;

            // Crystals, outlines and arcs use Sprites/Default when it exists and the coloured
            // shader otherwise.
            Shader pickaxeShader = Shader.Find("Sprites/Default") ?? garShader;
            Color needleNeon = new Color(1.0f, 0.34f, 0.92f, 0.50f);
            Color socketMetal = new Color(0.16f, 0.14f, 0.24f);
            Color socketHole = new Color(0.02f, 0.01f, 0.04f);
            // Fourteen needles in seven pairs. pairIndex 0..6 maps to pT from 0.14 to 0.86 in
            // equal steps of 0.12, which spreads the pairs along the carapace's length, and the
            // two needles of a pair sit on opposite sides through xdir.
            for (int ni = 0; ni < 14; ni++) {
                int pairIndex = ni / 2;
                float pT = Mathf.Lerp(0.14f, 0.86f, pairIndex / 6f);
                // cyl is the offset along z, from -0.2 for pair 0 to 0.16 for pair 6. cyO is a
                // centre height that rises by a sine peaking at pT 0.5. cyR is a radius that
                // narrows from 0.052 toward 0.024 but also gains a sine bulge. The socket sits 88
                // percent of cyR above cyO. For pair 3, pT = 0.5: cyl = -0.02, cyO = 0.085 + 0.02
                // = 0.105, cyR = 0.038 + 0.032 = 0.070, so socY ≈ 0.167.
                float cyl = Mathf.Lerp(-0.27f, 0.23f, pT);
                float cyO = Mathf.Sin(pT * Mathf.PI) * 0.085f + Mathf.Lerp(0.010f, 0.030f, pT);
                float cyR = Mathf.Lerp(0.052f, 0.024f, pT) + Mathf.Sin(pT * Mathf.PI) * 0.032f;
                float socY = cyO + cyR * 0.88f;
                float xdir = (ni % 2 == 0) ? -0.020f : 0.020f;
                // Maps the point from carapace space into root space: scale by the carapace's
                // local scale (1.12, 1.18, 1.08), rotate by its -10 degree local tilt, then add
                // its local position. This is the same order Unity applies to a child's offset, so
                // the sockets follow the carapace's placement.
                Vector3 socketLocal = carapace.transform.localPosition + carapace.transform.localRotation * Vector3.Scale(new Vector3(xdir, socY, cyl), carapace.transform.localScale);
                // Pitch runs from -36 degrees for pair 0 to -14 for pair 6, so the rear sockets
                // lean further. Roll is +10 degrees for even needles, on the -x side, and -10 for
                // odd ones, on the +x side.
                float socketPitch = Mathf.Lerp(-36f, -14f, pairIndex / 6f);
                float socketRoll = (ni % 2 == 0) ? 10f : -10f;
                Vector3 socketEuler = new Vector3(socketPitch, 0f, socketRoll);
                Quaternion socketRot = Quaternion.Euler(socketEuler);
                // socketUp is the socket's own up direction. The rim, hole and crystal are pushed
                // 0.002, 0.003 and 0.004 along it, so they stack in that order off the surface
                // without sharing a plane.
                Vector3 socketUp = socketRot * Vector3.up;

                // Metal screw rim + dark hole ring
                mND("ND_SocketRim_" + ni, "cylinder", socketLocal + socketUp * 0.002f, socketEuler, new Vector3(0.024f, 0.006f, 0.024f), socketMetal, 0.65f, 0.40f, false);
                mND("ND_SocketHole_" + ni, "cylinder", socketLocal + socketUp * 0.003f, socketEuler, new Vector3(0.015f, 0.007f, 0.015f), socketHole, 0.05f, 0.05f, false);

                // Crystal needle
                GameObject crystal = mND("ND_Crystal_" + ni, "needler_needle_hp", socketLocal + socketUp * 0.004f, socketEuler, new Vector3(0.016f, 0.085f, 0.016f), needleNeon, 0.15f, 0.95f, true);
                crystal.transform.SetParent(nCluster.transform, true);
                rig.NeedlerCrystals.Add(crystal.transform);

                // Bright transparent crystal material with a dark outline shell
                Renderer rend = crystal.GetComponent<MeshRenderer>();
                // The emissive material mND created for the crystal is replaced here by a
                // Sprites/Default material with alpha 0.94 and render queue 3002, so the crystal
                // is drawn late in the transparent range.
                if (rend != null) {
                    Material m = new Material(pickaxeShader);
                    Color brightNeon = new Color(1.0f, 0.34f, 0.92f, 0.94f);
                    m.color = brightNeon;
                    if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", brightNeon);
                    if (m.HasProperty("_Color")) m.SetColor("_Color", brightNeon);
                    m.renderQueue = 3002;
                    rend.material = m;
                }
                // The outline is a slightly larger copy of the needle mesh under the crystal: 14
                // percent wider, 1.5 percent taller and lowered 0.008. Its queue 2998 is below the
                // crystal's 3002, so Unity draws it first and the crystal is drawn over it,
                // leaving the dark copy visible only where it sticks out.
                GameObject outline = new GameObject("ND_CrystalOutline_" + ni);
                outline.transform.SetParent(crystal.transform, false);
                outline.transform.localPosition = new Vector3(0f, -0.008f, 0f);
                outline.transform.localRotation = Quaternion.identity;
                outline.transform.localScale = new Vector3(1.14f, 1.015f, 1.14f);
                MeshFilter outlineMesh = outline.AddComponent<MeshFilter>();
                outlineMesh.sharedMesh = GetMeteorHighPolyMesh("needler_needle_hp");
                MeshRenderer outlineRenderer = outline.AddComponent<MeshRenderer>();
                Material outlineMaterial = new Material(pickaxeShader);
                Color deepPurple = new Color(0.32f, 0.04f, 0.56f, 0.96f);
                outlineMaterial.color = deepPurple;
                if (outlineMaterial.HasProperty("_BaseColor")) outlineMaterial.SetColor("_BaseColor", deepPurple);
                if (outlineMaterial.HasProperty("_Color")) outlineMaterial.SetColor("_Color", deepPurple);
                outlineMaterial.renderQueue = 2998;
                outlineRenderer.material = outlineMaterial;
                outlineRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }

            // Electric arc lines, hidden until used
            for (int ai = 0; ai < 3; ai++) {
                // Each arc is a LineRenderer in local space with 12 points. No positions are
                // written here, so all points stay at the local origin until other code sets them.
                // The arcs start disabled and are listed in NeedlerArcs.
                GameObject arcObj = new GameObject("ND_ElecArc_" + ai);
                arcObj.transform.SetParent(root.transform, false);
                LineRenderer lArc = arcObj.AddComponent<LineRenderer>();
                lArc.useWorldSpace = false;
                lArc.positionCount = 12;
                lArc.startWidth = 0.005f;
                lArc.endWidth = 0.011f;
                lArc.numCornerVertices = 2;
                lArc.numCapVertices = 2;
                lArc.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                lArc.receiveShadows = false;
                Material mArc = new Material(pickaxeShader);
                mArc.color = new Color(0.74f, 0.24f, 1f, 0.96f);
                lArc.material = mArc;
                lArc.startColor = new Color(0.58f, 0.14f, 1f, 0.85f);
                lArc.endColor = new Color(0.95f, 0.72f, 1f, 1f);
                lArc.enabled = false;
                rig.NeedlerArcs.Add(lArc);
            }

            rig.MuzzleFlash = needlerTip.transform;

    } else if (gunId == "dragon_scimitar") {
                    // Dragon scimitar: two authored meshes at the root origin form the hilt and
                    // blade. The base pose is turned 72 degrees on y, and the Ads pose equals the
                    // base pose, so the aiming pose does not move it. The empty DS_BladeTip at (0,
                    // 0.55, 0.17) serves as the MuzzleFlash point.
                    rig.BaseLocalPos = new Vector3(0.32f, -0.35f, 0.42f);
                    rig.BaseLocalRot = new Vector3(12f, 72f, -10f);
                    rig.AdsLocalPos = rig.BaseLocalPos;
                    rig.AdsLocalRot = rig.BaseLocalRot;
                    root.transform.localPosition = rig.BaseLocalPos;
                    root.transform.localRotation = Quaternion.Euler(rig.BaseLocalRot);
                    root.transform.localScale = Vector3.one * 1.3f;
                    Color red = new Color(0.76f, 0.11f, 0.09f);
                    Color darkMetal = new Color(0.62f, 0.64f, 0.67f);
                    AddHpPart("DS_Hilt", "dragon_scimitar_bow_hp", root.transform, Vector3.zero, Vector3.zero, Vector3.one, darkMetal, null, 0.28f, 0.22f, gameShader);
                    AddHpPart("DS_Blade", "dragon_scimitar_blade_hp", root.transform, Vector3.zero, Vector3.zero, Vector3.one, red, null, 0.22f, 0.24f, gameShader);
                    GameObject ds_tip = new GameObject("DS_BladeTip");
                    ds_tip.transform.SetParent(root.transform, false);
                    ds_tip.transform.localPosition = new Vector3(0.0f, 0.55f, 0.17f);
                    rig.MuzzleFlash = ds_tip.transform;
                } else if (gunId == "dragon_defender") {
                    // Dragon defender sits left of the camera at x -0.30, with its Ads pose equal
                    // to its base pose. Its centre diamond is a small box turned 45 degrees on z.
                    rig.BaseLocalPos = new Vector3(-0.30f, -0.32f, 0.44f);
                    rig.BaseLocalRot = new Vector3(58f, 24f, -26f);
                    rig.AdsLocalPos = rig.BaseLocalPos;
                    rig.AdsLocalRot = rig.BaseLocalRot;
                    root.transform.localPosition = rig.BaseLocalPos;
                    root.transform.localRotation = Quaternion.Euler(rig.BaseLocalRot);
                    root.transform.localScale = Vector3.one * 0.96f;
                    Color red = new Color(0.76f, 0.11f, 0.09f);
                    Color black = new Color(0.22f, 0.23f, 0.26f);
                    AddHpPart("DD_RedBody", "dragon_defender_body_hp", root.transform, Vector3.zero, Vector3.zero, Vector3.one, red, null, 0.55f, 0.38f, gameShader);
                    AddHpPart("DD_DarkGuard", "dragon_defender_guard_hp", root.transform, Vector3.zero, Vector3.zero, Vector3.one, black, null, 0.35f, 0.25f, gameShader);
                    AddHpPart("DD_CenterDiamond", "beveled_box", root.transform, new Vector3(0f, 0.004f, 0f), new Vector3(0f, 0f, 45f), new Vector3(0.018f, 0.018f, 0.036f), new Color(0.04f, 0.04f, 0.05f), null, 0.10f, 0.20f, gameShader);
                } else if (gunId == "energy_sword") {
                    rig.BaseLocalPos = new Vector3(0.34f, -0.25f, 0.40f);
                    rig.BaseLocalRot = new Vector3(-10f, -44f, 18f);
                    rig.AdsLocalPos = rig.BaseLocalPos;
                    rig.AdsLocalRot = rig.BaseLocalRot;
                    root.transform.localPosition = rig.BaseLocalPos;
                    root.transform.localRotation = Quaternion.Euler(rig.BaseLocalRot);
                    root.transform.localScale = Vector3.one * 1.25f;

                    // Shader fallback goes from Sprites/Default to the coloured shader and then to
                    // the passed gameShader.
                    Shader swordTransparentShader = Shader.Find("Sprites/Default") ?? GetColoredShader() ?? gameShader;
                    Color silverGray = new Color(0.28f, 0.31f, 0.37f);
                    Color glowCyan = new Color(0.22f, 0.62f, 1.00f);

                    // The hilt is pushed 0.017 back in z, and the core node another 0.015 behind
                    // that at -0.032, while both blade meshes stay at the origin.
                    float plasmaSealDepth = -0.017f;
                    AddHpPart("ES_SculptedHilt", "energy_sword_hilt_hp", root.transform, new Vector3(0f, 0f, plasmaSealDepth), Vector3.zero, Vector3.one, silverGray, null, 0.85f, 0.62f, gameShader);
                    AddHpPart("ES_HiltCoreNode", "sphere", root.transform, new Vector3(0f, 0f, plasmaSealDepth - 0.015f), Vector3.zero, new Vector3(0.022f, 0.028f, 0.012f), glowCyan, null, 0.2f, 0.95f, swordTransparentShader);

                    // The two blade objects made next share one authored mesh. The inner one uses
                    // the opaque game shader. The outer one uses the transparent shader and is
                    // scaled 14 percent wider in x and 1.8 percent larger in y and z, so it
                    // encloses the inner one.
                    Texture2D plasmaCoreTex = GetEnergySwordPlasmaTex();
                    Texture2D arcScrollTex = GetEnergySwordArcScrollTex();

                    // Solid opaque inner plasma core mesh
                    GameObject plasmaMainObj = AddHpPart("ES_PlasmaMain", "energy_sword_blade_hp", root.transform, Vector3.zero, Vector3.zero, Vector3.one, Color.white, null, 0.0f, 0.85f, gameShader);

                    // Outer translucent diagonal-arc glow aura
                    GameObject plasmaFlowObj = AddHpPart("ES_PlasmaFlow", "energy_sword_blade_hp", root.transform, Vector3.zero, Vector3.zero, new Vector3(1.14f, 1.018f, 1.018f), Color.white, null, 0.0f, 1.0f, swordTransparentShader);

                    // Main Core Texture
                    Renderer mainRend = plasmaMainObj != null ? plasmaMainObj.GetComponent<Renderer>() : null;
                    // renderer.material returns this part's own material, which gets the plasma
                    // texture on both mainTexture and _BaseMap. Emission is set up only when the
                    // shader has _EmissionMap, with a colour slightly above 1 so the core reads
                    // brighter than its base. Queue 2000 keeps the core in the opaque geometry
                    // range.
                    if (mainRend != null && mainRend.material != null) {
                        Material m = mainRend.material;
                        m.mainTexture = plasmaCoreTex;
                        m.color = Color.white;
                        if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", plasmaCoreTex);
                        if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", Color.white);
                        if (m.HasProperty("_EmissionMap")) {
                            m.SetTexture("_EmissionMap", plasmaCoreTex);
                            m.SetColor("_EmissionColor", new Color(1.05f, 1.05f, 1.1f, 1f));
                            m.EnableKeyword("_EMISSION");
                        }
                        m.renderQueue = 2000;
                        mainRend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                        rig.ExtraGlowRenderers.Add(mainRend);
                    }

                    // Diagonal Arc Glow Texture (Translucent Overlay)
                    Renderer flowRend = plasmaFlowObj != null ? plasmaFlowObj.GetComponent<Renderer>() : null;
                    // The outer aura gets a brand-new transparent material instead of editing the
                    // one AddHpPart made. Its queue 3002 draws it after the core. Both blade
                    // renderers go into ExtraGlowRenderers, core first.
                    if (flowRend != null) {
                        Material m = new Material(swordTransparentShader);
                        m.mainTexture = arcScrollTex;
                        m.color = new Color(0.75f, 0.94f, 1f, 0.42f);
                        if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", new Color(0.75f, 0.94f, 1f, 0.42f));
                        m.renderQueue = 3002;
                        flowRend.material = m;
                        flowRend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                        rig.ExtraGlowRenderers.Add(flowRend);
                    }

                    // ES_Tip at z 0.92 is the sword's MuzzleFlash marker.
                    GameObject swordTip = new GameObject("ES_Tip");
                    swordTip.transform.SetParent(root.transform, false);
                    swordTip.transform.localPosition = new Vector3(0f, 0f, 0.92f);
                    rig.MuzzleFlash = swordTip.transform;
                } else if (gunId == "power_rings") {
                    // Power rings sit at the right of the view, with the Ads pose equal to the
                    // base pose and a unit scale.
                    rig.BaseLocalPos = new Vector3(0.24f, -0.22f, 0.44f);
                    rig.BaseLocalRot = new Vector3(8f, -18f, 0f);
                    rig.AdsLocalPos = rig.BaseLocalPos;
                    rig.AdsLocalRot = rig.BaseLocalRot;
                    root.transform.localPosition = rig.BaseLocalPos;
                    root.transform.localRotation = Quaternion.Euler(rig.BaseLocalRot);
                    root.transform.localScale = Vector3.one;

                    // The ring and rim meshes are built once here and shared by all three rings,
                    // while each ring and rim gets its own material below.
                    Mesh ringTorus = BuildTorusMesh(0.088f, 0.022f, 36, 14);
                    Mesh rimTorus = BuildTorusMesh(0.088f, 0.011f, 28, 10);
                    Color ringGold = new Color(1.0f, 0.84f, 0.08f);
                    Color rimGold = new Color(1.0f, 0.96f, 0.56f);
                    // Rings are spread in x by (i - 1) × 0.065, giving -0.065, 0 and 0.065. The
                    // middle ring rises to y 0.032 while the outer two drop to -0.012, and each
                    // steps 0.035 forward in z. All are tipped 78 degrees on x and fanned by i ×
                    // 34 degrees on y.
                    for (int i = 0; i < 3; i++) {
                        GameObject ringObj = new GameObject("PR_Ring_" + i);
                        ringObj.transform.SetParent(root.transform, false);
                        ringObj.transform.localPosition = new Vector3((i - 1) * 0.065f, i == 1 ? 0.032f : -0.012f, i * 0.035f);
                        ringObj.transform.localRotation = Quaternion.Euler(78f, i * 34f, 0f);
                        MeshFilter mf = ringObj.AddComponent<MeshFilter>();
                        mf.sharedMesh = ringTorus;
                        MeshRenderer mr = ringObj.AddComponent<MeshRenderer>();
                        // Shader fallback goes from the coloured shader to gameShader and then to
                        // the built-in Standard shader.
                        Material mat = new Material(GetColoredShader() ?? gameShader ?? Shader.Find("Standard"));
                        mat.color = ringGold;
                        if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", ringGold);
                        if (mat.HasProperty("_Metallic")) mat.SetFloat("_Metallic", 0.92f);
                        if (mat.HasProperty("_Smoothness")) mat.SetFloat("_Smoothness", 0.94f);
                        mr.material = mat;

                        // The rim is a child of its ring, lifted 0.012 along the ring's local y,
                        // so it follows the ring's rotation.
                        GameObject rim = new GameObject("PR_Rim_" + i);
                        rim.transform.SetParent(ringObj.transform, false);
                        rim.transform.localPosition = new Vector3(0f, 0.012f, 0f);
                        MeshFilter rf = rim.AddComponent<MeshFilter>();
                        rf.sharedMesh = rimTorus;
                        MeshRenderer rr = rim.AddComponent<MeshRenderer>();
                        Material rmat = new Material(GetColoredShader() ?? gameShader ?? Shader.Find("Standard"));
                        rmat.color = rimGold;
                        if (rmat.HasProperty("_Metallic")) rmat.SetFloat("_Metallic", 0.95f);
                        if (rmat.HasProperty("_Smoothness")) rmat.SetFloat("_Smoothness", 0.98f);
                        rr.material = rmat;

                        // Only the ring transforms go into ExtraAnimParts, three entries in order
                        // of i; the rims move with them as children.
                        rig.ExtraAnimParts.Add(ringObj.transform);
                    }
                } else if (gunId == "keyblade") {
                    rig.BaseLocalPos = new Vector3(0.30f, -0.30f, 0.50f);
                    rig.BaseLocalRot = new Vector3(14f, -38f, 10f);
                    rig.AdsLocalPos = rig.BaseLocalPos;
                    rig.AdsLocalRot = rig.BaseLocalRot;
                    root.transform.localPosition = rig.BaseLocalPos;
                    root.transform.localRotation = Quaternion.Euler(rig.BaseLocalRot);
                    root.transform.localScale = Vector3.one * 1.05f;
        // Keyblade with detailed handle, guard, shaft, crown bit and a dangling charm
                Shader transKB = Shader.Find("Sprites/Default") ?? GetColoredShader() ?? gameShader;
                Color kbSilver = new Color(0.84f, 0.87f, 0.91f), kbSilverL = new Color(0.90f, 0.92f, 0.96f);
                Color kbDark = new Color(0.38f, 0.41f, 0.46f), kbGold = new Color(0.98f, 0.78f, 0.14f), kbBlack = new Color(0.09f, 0.09f, 0.11f);
                Color kbBlue = new Color(0.09f, 0.28f, 0.78f), kbGroove = new Color(0.14f, 0.15f, 0.18f), copperSage = new Color(0.84f, 0.56f, 0.42f);
                    // CORE HANDLE GROUP
                    AddHpPart("KB_GripCore", "keyblade_grip_hp", root.transform, Vector3.zero, Vector3.zero, Vector3.one, kbBlack, null, 0.12f, 0.28f, gameShader);
                    AddHpPart("KB_RearFerruleLip", "cylinder", root.transform, new Vector3(0f, -0.062f, 0f), Vector3.zero, new Vector3(0.044f, 0.005f, 0.044f), kbGold, null, 0.62f, 0.42f, gameShader);
                    AddHpPart("KB_RearFerrule", "cylinder", root.transform, new Vector3(0f, -0.075f, 0f), Vector3.zero, new Vector3(0.038f, 0.011f, 0.038f), kbGold, null, 0.62f, 0.42f, gameShader);
                    AddHpPart("KB_PommelCap", "cylinder", root.transform, new Vector3(0f, -0.128f, 0f), Vector3.zero, new Vector3(0.030f, 0.008f, 0.030f), kbGold, null, 0.62f, 0.42f, gameShader);
                    AddHpPart("KB_FrontBand1", "cylinder", root.transform, new Vector3(0f, 0.062f, 0f), Vector3.zero, new Vector3(0.044f, 0.0045f, 0.044f), kbGold, null, 0.62f, 0.42f, gameShader);
                    AddHpPart("KB_FrontFerrule", "cylinder", root.transform, new Vector3(0f, 0.070f, 0f), Vector3.zero, new Vector3(0.038f, 0.008f, 0.038f), kbGold, null, 0.62f, 0.42f, gameShader);
                    AddHpPart("KB_FrontBand2", "cylinder", root.transform, new Vector3(0f, 0.077f, 0f), Vector3.zero, new Vector3(0.042f, 0.0035f, 0.042f), kbGold, null, 0.62f, 0.42f, gameShader);
                    AddHpPart("KB_GoldGuard", "keyblade_guard_hp", root.transform, Vector3.zero, Vector3.zero, Vector3.one, kbGold, null, 0.62f, 0.42f, gameShader);
                    // COLLAR
                    AddHpPart("KB_CollarBlue", "cylinder", root.transform, new Vector3(0f, 0.126f, 0f), Vector3.zero, new Vector3(0.048f, 0.018f, 0.048f), kbBlue, null, 0.42f, 0.50f, gameShader);
                    AddHpPart("KB_CollarGroove", "cylinder", root.transform, new Vector3(0f, 0.144f, 0f), Vector3.zero, new Vector3(0.039f, 0.003f, 0.039f), kbGroove, null, 0.25f, 0.35f, gameShader);
                    // SHAFT
                    AddHpPart("KB_ShaftLathed", "keyblade_shaft_hp", root.transform, Vector3.zero, Vector3.zero, Vector3.one, kbSilver, null, 0.65f, 0.46f, gameShader);
                    AddHpPart("KB_ShaftRing1", "cylinder", root.transform, new Vector3(0f, 0.158f, 0f), Vector3.zero, new Vector3(0.045f, 0.0024f, 0.045f), kbGroove, null, 0.25f, 0.35f, gameShader);
                    AddHpPart("KB_ShaftRing2", "cylinder", root.transform, new Vector3(0f, 0.169f, 0f), Vector3.zero, new Vector3(0.045f, 0.0024f, 0.045f), kbGroove, null, 0.25f, 0.35f, gameShader);
                    // CROWN COLLAR
                    AddHpPart("KB_CrownCollar", "cylinder", root.transform, new Vector3(0f, 0.562f, 0f), Vector3.zero, new Vector3(0.048f, 0.008f, 0.048f), kbSilver, null, 0.65f, 0.46f, gameShader);
                    AddHpPart("KB_CrownBit", "keyblade_bit_hp", root.transform, new Vector3(0f, 0.658f, 0.014f), Vector3.zero, Vector3.one, kbSilverL, null, 0.45f, 0.36f, gameShader);
                    // LOWER DANGLING CHARM
                    GameObject charmPivot = new GameObject("KB_CharmPivot");
                    // The charm hangs from an empty pivot just above the pommel cap at y -0.122.
                    // The eyelet, clasp, links and charm are all its children, and the pivot is
                    // stored as SecondaryPivot, so turning it swings the whole charm together.
                    charmPivot.transform.SetParent(root.transform, false);
                    charmPivot.transform.localPosition = new Vector3(0f, -0.122f, 0f);
                    AddHpPart("KB_PommelEyelet", "cylinder", charmPivot.transform, new Vector3(0f, -0.004f, 0f), new Vector3(0f, 0f, 90f), new Vector3(0.012f, 0.006f, 0.012f), kbGold, null, 0.62f, 0.42f, gameShader);
                    AddHpPart("KB_CopperClasp", "cylinder", charmPivot.transform, new Vector3(0f, -0.016f, 0f), Vector3.zero, new Vector3(0.010f, 0.008f, 0.010f), copperSage, null, 0.55f, 0.45f, gameShader);
                    // One torus mesh and one material are shared by all seven links.
                    Mesh chainLink = BuildTorusMesh(0.0095f, 0.0028f, 32, 14);
                    Material chainMat = new Material(GetColoredShader() ?? gameShader ?? Shader.Find("Standard"));
                    chainMat.color = kbDark;
                    if (chainMat.HasProperty("_BaseColor")) chainMat.SetColor("_BaseColor", kbDark);
                    if (chainMat.HasProperty("_Metallic")) chainMat.SetFloat("_Metallic", 0.58f);
                    if (chainMat.HasProperty("_Smoothness")) chainMat.SetFloat("_Smoothness", 0.44f);
                    // Links hang 0.0135 apart, from y -0.028 down to -0.028 - 6 × 0.0135 = -0.109
                    // below the pivot. After the 90 degree x tilt, even links are turned 0 and odd
                    // links 90 degrees on y, so neighbours lie in crossing planes. The 0.85 by
                    // 1.25 scale stretches each ring into an oval.
                    for (int ci = 0; ci < 7; ci++) {
                        GameObject link = new GameObject("KB_Link_" + ci);
                        link.transform.SetParent(charmPivot.transform, false);
                        link.transform.localPosition = new Vector3(0f, -0.028f - ci * 0.0135f, 0f);
                        link.transform.localRotation = Quaternion.Euler(90f, ci % 2 == 0 ? 0f : 90f, 0f);
                        link.transform.localScale = new Vector3(0.85f, 1.25f, 1f);
                        MeshFilter linkFilter = link.AddComponent<MeshFilter>();
                        linkFilter.sharedMesh = chainLink;
                        MeshRenderer linkRenderer = link.AddComponent<MeshRenderer>();
                        linkRenderer.material = chainMat;
                    }
                    // The charm is a 0.036 head sphere at y -0.145 with four 0.021 spheres on its
                    // diagonals, each 0.021 out in both x and y.
                    float charmTop = -0.145f;
                    AddHpPart("KB_CharmHead", "sphere", charmPivot.transform, new Vector3(0f, charmTop, 0f), Vector3.zero, new Vector3(0.036f, 0.036f, 0.036f), kbDark, null, 0.58f, 0.44f, gameShader);
                    AddHpPart("KB_CharmEarTL", "sphere", charmPivot.transform, new Vector3(-0.021f, charmTop + 0.021f, 0f), Vector3.zero, new Vector3(0.021f, 0.021f, 0.021f), kbDark, null, 0.58f, 0.44f, gameShader);
                    AddHpPart("KB_CharmEarTR", "sphere", charmPivot.transform, new Vector3(0.021f, charmTop + 0.021f, 0f), Vector3.zero, new Vector3(0.021f, 0.021f, 0.021f), kbDark, null, 0.58f, 0.44f, gameShader);
                    AddHpPart("KB_CharmEarBL", "sphere", charmPivot.transform, new Vector3(-0.021f, charmTop - 0.021f, 0f), Vector3.zero, new Vector3(0.021f, 0.021f, 0.021f), kbDark, null, 0.58f, 0.44f, gameShader);
                    AddHpPart("KB_CharmEarBR", "sphere", charmPivot.transform, new Vector3(0.021f, charmTop - 0.021f, 0f), Vector3.zero, new Vector3(0.021f, 0.021f, 0.021f), kbDark, null, 0.58f, 0.44f, gameShader);
                    rig.SecondaryPivot = charmPivot.transform;
                    // Tip trail and sparks, idle until the swing turns them on.
                    GameObject reactorTrail = new GameObject("KB_Tip");
                    reactorTrail.transform.SetParent(root.transform, false);
                    reactorTrail.transform.localPosition = new Vector3(0f, 0.74f, 0.12f);
                    TrailRenderer reactorChiliTrail = reactorTrail.AddComponent<TrailRenderer>();
                    // The trail starts with emitting false and draws nothing until it is switched
                    // on. Over 0.28 seconds its width tapers from 0.048 to 0.004 and its colour
                    // fades from opaque gold to fully transparent orange.
                    reactorChiliTrail.time = 0.28f;
                    reactorChiliTrail.startWidth = 0.048f;
                    reactorChiliTrail.endWidth = 0.004f;
                    reactorChiliTrail.numCapVertices = 3;
                    Material trailMat = new Material(transKB);
                    trailMat.color = new Color(1f, 0.62f, 0.14f, 0.92f);
                    trailMat.renderQueue = 3003;
                    reactorChiliTrail.material = trailMat;
                    reactorChiliTrail.startColor = new Color(1f, 0.84f, 0.28f, 0.95f);
                    reactorChiliTrail.endColor = new Color(0.98f, 0.26f, 0.04f, 0f);
                    reactorChiliTrail.emitting = false;
                    reactorChiliTrail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

                    // Adding a ParticleSystem also adds a ParticleSystemRenderer, which is why
                    // that renderer is fetched below rather than added. Module structs such as
                    // main act as handles, so setting their fields changes the system directly.
                    // World simulation space leaves emitted sparks behind as the tip moves.
                    ParticleSystem reactorChiliSpark = reactorTrail.AddComponent<ParticleSystem>();
                    var reactorSparkMain = reactorChiliSpark.main;
                    reactorSparkMain.simulationSpace = ParticleSystemSimulationSpace.World;
                    reactorSparkMain.startLifetime = new ParticleSystem.MinMaxCurve(0.22f, 0.45f);
                    reactorSparkMain.startSpeed = new ParticleSystem.MinMaxCurve(0.3f, 1.4f);
                    reactorSparkMain.startSize = new ParticleSystem.MinMaxCurve(0.016f, 0.038f);
                    reactorSparkMain.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.86f, 0.30f, 1f), new Color(1f, 0.32f, 0.06f, 0.9f));
                    reactorSparkMain.gravityModifier = 0.35f;
                    reactorSparkMain.maxParticles = 120;
                    var reactorSparkEmission = reactorChiliSpark.emission;
                    // With a rate of zero the system emits nothing on its own; particles appear
                    // only when they are emitted explicitly, up to 120 alive at once.
                    reactorSparkEmission.rateOverTime = 0f;
                    var reactorSparkShape = reactorChiliSpark.shape;
                    reactorSparkShape.shapeType = ParticleSystemShapeType.Sphere;
                    reactorSparkShape.radius = 0.025f;
                    ParticleSystemRenderer reactorSparkRenderer = reactorTrail.GetComponent<ParticleSystemRenderer>();
                    if (reactorSparkRenderer != null) {
                        Material sparkMat = new Material(transKB);
                        sparkMat.color = new Color(1f, 0.58f, 0.14f, 0.95f);
                        sparkMat.renderQueue = 3003;
                        reactorSparkRenderer.material = sparkMat;
                        reactorSparkRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    }
                    // KB_Tip is both an ExtraAnimParts entry and the MuzzleFlash, so the trail and
                    // the sparks on it are reached through either.
                    rig.ExtraAnimParts.Add(reactorTrail.transform);
                    rig.MuzzleFlash = reactorTrail.transform;
    } else if (gunId == "lancer_ar") {
                    // Lancer: receiver, grip, saw blade and guide are authored meshes placed at
                    // the origin with unit scale, and boxes and cylinders add the details. The Ads
                    // pose centres the gun at x 0 and pulls it 0.18 closer.
                    rig.BaseLocalPos = new Vector3(0.24f, -0.23f, 0.54f);
                    rig.BaseLocalRot = new Vector3(-1.5f, -3.5f, 2f);
                    rig.AdsLocalPos = new Vector3(0.0f, -0.105f, 0.36f);
                    rig.AdsLocalRot = Vector3.zero;
                    root.transform.localPosition = rig.BaseLocalPos;
                    root.transform.localRotation = Quaternion.Euler(rig.BaseLocalRot);
                    root.transform.localScale = Vector3.one * 1.24f;

                    Shader lancerTransparentShader = Shader.Find("Sprites/Default") ?? GetColoredShader() ?? gameShader;
                    Color baseGunMetal = new Color(0.22f, 0.25f, 0.29f);
                    Color plasticBlack = new Color(0.09f, 0.10f, 0.13f);
                    Color steelHighlight = new Color(0.38f, 0.42f, 0.48f);
                    Color neonBlue = new Color(0.18f, 0.74f, 1.00f);
                    Color chainSteel = new Color(0.80f, 0.84f, 0.90f);

                    AddHpPart("LN_Receiver", "lancer_receiver_hp", root.transform, Vector3.zero, Vector3.zero, Vector3.one, baseGunMetal, "lancer_steel", 0.68f, 0.54f, gameShader);
                    AddHpPart("LN_LowerFrame", "beveled_box", root.transform, new Vector3(0f, -0.024f, -0.030f), Vector3.zero, new Vector3(0.068f, 0.044f, 0.300f), plasticBlack, "lancer_steel", 0.48f, 0.38f, gameShader);
                    AddHpPart("LN_Buttpad", "beveled_box", root.transform, new Vector3(0f, -0.014f, -0.348f), Vector3.zero, new Vector3(0.062f, 0.092f, 0.022f), new Color(0.05f, 0.05f, 0.06f), null, 0.10f, 0.12f, gameShader);

                    // s = -1 then 1 mirrors the side plates and stock lights. The mid lights share
                    // the plates' ±0.041, while the top lights sit slightly inside at ±0.038.
                    for (int s = -1; s <= 1; s += 2) {
                        float sx = s * 0.041f;
                        AddHpPart("LN_SidePlate_" + s, "beveled_box", root.transform, new Vector3(sx, 0.008f, -0.070f), Vector3.zero, new Vector3(0.008f, 0.036f, 0.180f), steelHighlight, "lancer_steel", 0.70f, 0.50f, gameShader);
                        AddHpPart("LN_StockLedTop_" + s, "beveled_box", root.transform, new Vector3(s * 0.038f, 0.012f, -0.295f), Vector3.zero, new Vector3(0.005f, 0.007f, 0.024f), neonBlue, null, 0f, 0.95f, lancerTransparentShader);
                        AddHpPart("LN_StockLedMid_" + s, "beveled_box", root.transform, new Vector3(sx, -0.008f, -0.255f), Vector3.zero, new Vector3(0.005f, 0.007f, 0.044f), neonBlue, null, 0f, 0.95f, lancerTransparentShader);
                    }

                    AddHpPart("LN_ChargeRail", "beveled_box", root.transform, new Vector3(-0.044f, 0.026f, -0.035f), Vector3.zero, new Vector3(0.012f, 0.014f, 0.175f), plasticBlack, null, 0.60f, 0.50f, gameShader);
                    // The charging rod and knob hang off an empty pivot at the root origin, stored
                    // as SecondaryPivot. Because the pivot sits at zero, their listed positions
                    // are also their places on the gun, and moving the pivot carries both
                    // together.
                    GameObject chargePivot = new GameObject("LN_ChargeHandlePivot");
                    chargePivot.transform.SetParent(root.transform, false);
                    chargePivot.transform.localPosition = Vector3.zero;
                    AddHpPart("LN_ChargeRod", "cylinder", chargePivot.transform, new Vector3(-0.054f, 0.026f, 0.015f), new Vector3(90f, 0f, 0f), new Vector3(0.016f, 0.065f, 0.016f), steelHighlight, "lancer_steel", 0.78f, 0.62f, gameShader);
                    AddHpPart("LN_ChargeKnob", "cylinder", chargePivot.transform, new Vector3(-0.068f, 0.026f, 0.042f), new Vector3(0f, 0f, 90f), new Vector3(0.022f, 0.022f, 0.022f), plasticBlack, "grip_knurl", 0.50f, 0.40f, gameShader);
                    rig.SecondaryPivot = chargePivot.transform;

                    AddHpPart("LN_Grip", "lancer_grip_hp", root.transform, Vector3.zero, Vector3.zero, Vector3.one, plasticBlack, "grip_knurl", 0.18f, 0.28f, gameShader);
                    AddHpPart("LN_GripCollar", "cylinder", root.transform, new Vector3(0f, -0.036f, -0.145f), new Vector3(-14f, 0f, 0f), new Vector3(0.048f, 0.016f, 0.056f), steelHighlight, "lancer_steel", 0.60f, 0.50f, gameShader);
                    AddHpPart("LN_TrigGuardBot", "beveled_box", root.transform, new Vector3(0f, -0.066f, -0.095f), Vector3.zero, new Vector3(0.018f, 0.008f, 0.062f), baseGunMetal, null, 0.55f, 0.45f, gameShader);
                    AddHpPart("LN_TrigGuardSpur", "beveled_box", root.transform, new Vector3(0f, -0.076f, -0.066f), new Vector3(32f, 0f, 0f), new Vector3(0.014f, 0.020f, 0.010f), baseGunMetal, null, 0.55f, 0.45f, gameShader);
                    AddHpPart("LN_Trigger", "beveled_box", root.transform, new Vector3(0f, -0.048f, -0.096f), new Vector3(22f, 0f, 0f), new Vector3(0.008f, 0.022f, 0.010f), steelHighlight, null, 0.75f, 0.60f, gameShader);

                    // The magazine follows the same pattern: an empty pivot at the origin holds
                    // the box, ribs and stripe, and is the reload part with zero and identity as
                    // its start pose. The magazine guards below stay on the root.
                    GameObject magPivot = new GameObject("LN_MagPivot");
                    magPivot.transform.SetParent(root.transform, false);
                    magPivot.transform.localPosition = Vector3.zero;
                    AddHpPart("LN_BoxMag", "beveled_box", magPivot.transform, new Vector3(0f, -0.106f, -0.012f), Vector3.zero, new Vector3(0.046f, 0.118f, 0.108f), steelHighlight, "lancer_steel", 0.58f, 0.44f, gameShader);
                    // Four ribs 0.022 apart run from y -0.076 to -0.142. At 0.050 they are
                    // slightly wider than the 0.046 box, so they stand proud of it.
                    for (int r = 0; r < 4; r++) {
                        AddHpPart("LN_MagRib_" + r, "beveled_box", magPivot.transform, new Vector3(0f, -0.076f - r * 0.022f, -0.012f), Vector3.zero, new Vector3(0.050f, 0.007f, 0.102f), plasticBlack, null, 0.50f, 0.40f, gameShader);
                    }
                    AddHpPart("LN_MagStripe", "beveled_box", magPivot.transform, new Vector3(0f, -0.106f, -0.064f), Vector3.zero, new Vector3(0.048f, 0.100f, 0.010f), neonBlue, null, 0.10f, 0.90f, lancerTransparentShader);
                    rig.ReloadPart = magPivot.transform;
                    rig.ReloadPartOrigPos = Vector3.zero;
                    rig.ReloadPartOrigRot = Quaternion.identity;

                    AddHpPart("LN_MagGuardBot", "beveled_box", root.transform, new Vector3(0f, -0.172f, -0.016f), Vector3.zero, new Vector3(0.054f, 0.016f, 0.128f), plasticBlack, null, 0.55f, 0.40f, gameShader);
                    AddHpPart("LN_MagGuardRear", "beveled_box", root.transform, new Vector3(0f, -0.112f, -0.072f), new Vector3(-12f, 0f, 0f), new Vector3(0.050f, 0.118f, 0.018f), baseGunMetal, null, 0.60f, 0.45f, gameShader);

                    // Three cylinders turned 90 degrees on z share one centre: drum, ring and
                    // inner core. Their widths are 0.098, 0.078 and 0.062, and their lengths grow
                    // 0.082, 0.086 and 0.088, so each inner piece pokes slightly past the one
                    // outside it.
                    AddHpPart("LN_MotorDrum", "cylinder", root.transform, new Vector3(0f, -0.054f, 0.066f), new Vector3(0f, 0f, 90f), new Vector3(0.098f, 0.082f, 0.098f), baseGunMetal, "lancer_steel", 0.72f, 0.58f, gameShader);
                    AddHpPart("LN_MotorRing", "cylinder", root.transform, new Vector3(0f, -0.054f, 0.066f), new Vector3(0f, 0f, 90f), new Vector3(0.078f, 0.086f, 0.078f), steelHighlight, null, 0.75f, 0.60f, gameShader);
                    AddHpPart("LN_MotorInner", "cylinder", root.transform, new Vector3(0f, -0.054f, 0.066f), new Vector3(0f, 0f, 90f), new Vector3(0.062f, 0.088f, 0.062f), plasticBlack, null, 0.55f, 0.45f, gameShader);
                    for (int s = -1; s <= 1; s += 2) {
                        AddHpPart("LN_MotorLed_" + s, "beveled_box", root.transform, new Vector3(s * 0.045f, -0.054f, 0.066f), new Vector3(-42f, 0f, 0f), new Vector3(0.005f, 0.034f, 0.007f), neonBlue, null, 0f, 0.95f, lancerTransparentShader);
                    }

                    // Six rail blocks 0.026 apart run along the top from z 0.090 to 0.220. Five
                    // vents 0.048 apart run from 0.095 to 0.287 just below them.
                    for (int i = 0; i < 6; i++) {
                        AddHpPart("LN_PicRail_" + i, "beveled_box", root.transform, new Vector3(0f, 0.058f, 0.090f + i * 0.026f), Vector3.zero, new Vector3(0.030f, 0.009f, 0.015f), steelHighlight, null, 0.65f, 0.50f, gameShader);
                    }
                    for (int i = 0; i < 5; i++) {
                        float zVal = 0.095f + i * 0.048f;
                        AddHpPart("LN_ShroudVent_" + i, "beveled_box", root.transform, new Vector3(0f, 0.036f, zVal), Vector3.zero, new Vector3(0.078f, 0.013f, 0.028f), plasticBlack, null, 0.30f, 0.30f, gameShader);
                    }

                    AddHpPart("LN_Handguard", "beveled_box", root.transform, new Vector3(0f, -0.010f, 0.228f), Vector3.zero, new Vector3(0.068f, 0.044f, 0.210f), plasticBlack, "grip_knurl", 0.25f, 0.32f, gameShader);
                    // Thirteen ribs 0.016 apart run from z 0.132 to 0.324. Each is slightly wider
                    // than the 0.210-long handguard centred at 0.228, which spans 0.123 to 0.333.
                    for (int r = 0; r < 13; r++) {
                        AddHpPart("LN_HgRib_" + r, "beveled_box", root.transform, new Vector3(0f, -0.010f, 0.132f + r * 0.016f), Vector3.zero, new Vector3(0.073f, 0.042f, 0.007f), baseGunMetal, null, 0.35f, 0.35f, gameShader);
                    }

                    AddHpPart("LN_RearSightBase", "beveled_box", root.transform, new Vector3(0f, 0.066f, -0.055f), Vector3.zero, new Vector3(0.032f, 0.011f, 0.044f), baseGunMetal, "lancer_steel", 0.68f, 0.54f, gameShader);
                    AddHpPart("LN_RearSightRamp", "beveled_box", root.transform, new Vector3(0f, 0.064f, -0.080f), new Vector3(24f, 0f, 0f), new Vector3(0.024f, 0.008f, 0.022f), plasticBlack, null, 0.60f, 0.45f, gameShader);
                    AddHpPart("LN_RearSightRing", "lancer_sight_ring_hp", root.transform, new Vector3(0f, 0.084f, -0.055f), Vector3.zero, new Vector3(0.026f, 0.026f, 0.008f), steelHighlight, "lancer_steel", 0.78f, 0.62f, gameShader);
                    AddHpPart("LN_RearSightEarL", "beveled_box", root.transform, new Vector3(-0.015f, 0.078f, -0.055f), new Vector3(0f, 0f, 10f), new Vector3(0.005f, 0.016f, 0.012f), plasticBlack, null, 0.65f, 0.50f, gameShader);
                    AddHpPart("LN_RearSightEarR", "beveled_box", root.transform, new Vector3(0.015f, 0.078f, -0.055f), new Vector3(0f, 0f, -10f), new Vector3(0.005f, 0.016f, 0.012f), plasticBlack, null, 0.65f, 0.50f, gameShader);
                    AddHpPart("LN_RearSightKnob", "cylinder", root.transform, new Vector3(0f, 0.070f, -0.095f), new Vector3(0f, 0f, 90f), new Vector3(0.012f, 0.018f, 0.012f), steelHighlight, "grip_knurl", 0.70f, 0.50f, gameShader);

                    AddHpPart("LN_FrontSightBase", "beveled_box", root.transform, new Vector3(0f, 0.055f, 0.305f), Vector3.zero, new Vector3(0.022f, 0.012f, 0.024f), baseGunMetal, "lancer_steel", 0.68f, 0.54f, gameShader);
                    AddHpPart("LN_FrontSightHood", "lancer_sight_ring_hp", root.transform, new Vector3(0f, 0.076f, 0.305f), Vector3.zero, new Vector3(0.022f, 0.022f, 0.018f), steelHighlight, "lancer_steel", 0.76f, 0.60f, gameShader);
                    AddHpPart("LN_FrontSightPost", "beveled_box", root.transform, new Vector3(0f, 0.068f, 0.305f), Vector3.zero, new Vector3(0.004f, 0.011f, 0.005f), plasticBlack, null, 0.60f, 0.45f, gameShader);
                    AddHpPart("LN_FrontSightDot", "sphere", root.transform, new Vector3(0f, 0.075f, 0.305f), Vector3.zero, new Vector3(0.0045f, 0.0045f, 0.0045f), neonBlue, null, 0f, 0.95f, lancerTransparentShader);

                    AddHpPart("LN_BarrelCollar", "cylinder", root.transform, new Vector3(0f, 0.028f, 0.335f), new Vector3(90f, 0f, 0f), new Vector3(0.052f, 0.024f, 0.052f), steelHighlight, "lancer_steel", 0.78f, 0.62f, gameShader);
                    AddHpPart("LN_Barrel", "cylinder", root.transform, new Vector3(0f, 0.028f, 0.382f), new Vector3(90f, 0f, 0f), new Vector3(0.024f, 0.110f, 0.024f), steelHighlight, "lancer_steel", 0.80f, 0.68f, gameShader);
                    AddHpPart("LN_FlashHider", "cylinder", root.transform, new Vector3(0f, 0.028f, 0.442f), new Vector3(90f, 0f, 0f), new Vector3(0.032f, 0.048f, 0.032f), plasticBlack, "lancer_steel", 0.78f, 0.62f, gameShader);

                    AddHpPart("LN_SawBlade", "lancer_saw_blade_hp", root.transform, Vector3.zero, Vector3.zero, Vector3.one, steelHighlight, "lancer_saw_steel", 0.74f, 0.58f, gameShader);
                    AddHpPart("LN_SawGuide", "lancer_saw_guide_hp", root.transform, Vector3.zero, Vector3.zero, Vector3.one, baseGunMetal, "lancer_steel", 0.68f, 0.54f, gameShader);
                    AddHpPart("LN_BladeHub", "cylinder", root.transform, new Vector3(0f, -0.022f, 0.32f), new Vector3(0f, 0f, 90f), new Vector3(0.054f, 0.026f, 0.054f), plasticBlack, "lancer_saw_steel", 0.72f, 0.55f, gameShader);
                    AddHpPart("LN_BladeBolt", "cylinder", root.transform, new Vector3(0f, -0.022f, 0.32f), new Vector3(0f, 0f, 90f), new Vector3(0.022f, 0.030f, 0.022f), chainSteel, "lancer_saw_steel", 0.85f, 0.75f, gameShader);
                    AddHpPart("LN_SawBrace", "beveled_box", root.transform, new Vector3(0f, -0.044f, 0.335f), new Vector3(36f, 0f, 0f), new Vector3(0.040f, 0.048f, 0.030f), steelHighlight, null, 0.68f, 0.55f, gameShader);
                    // All 28 teeth start at the root origin with no rotation and the same mesh.
                    // Every fourth one (t = 0, 4, … 24, seven teeth) is scaled up by 1.05 and
                    // 1.12. Nothing here spreads them around the blade; they are the only
                    // ExtraAnimParts entries for this gun, in index order.
                    for (int t = 0; t < 28; t++) {
                        Vector3 toothScale = t % 4 == 0 ? new Vector3(1.05f, 1.12f, 1.05f) : Vector3.one;
                        GameObject tooth = AddHpPart("LN_Tooth_" + t, "lancer_tooth_hp", root.transform, Vector3.zero, Vector3.zero, toothScale, chainSteel, "lancer_saw_steel", 0.88f, 0.78f, gameShader);
                        rig.ExtraAnimParts.Add(tooth.transform);
                    }
                    // The muzzle marker sits at z 0.490, ahead of the flash hider centred at
                    // 0.442.
                    GameObject lancerMuzzle = new GameObject("LN_Muzzle");
                    lancerMuzzle.transform.SetParent(root.transform, false);
                    lancerMuzzle.transform.localPosition = new Vector3(0f, 0.028f, 0.490f);
                    rig.MuzzleFlash = lancerMuzzle.transform;

                } else if (gunId == "diamond_pickaxe") {
                    // Pickaxe: placed low and far to the right at (0.42, -0.34), with the Ads pose
                    // equal to the base pose.
                    rig.BaseLocalPos = new Vector3(0.42f, -0.34f, 0.56f);
                    rig.BaseLocalRot = new Vector3(-6f, -22f, 12f);
                    rig.AdsLocalPos = rig.BaseLocalPos;
                    rig.AdsLocalRot = rig.BaseLocalRot;
                    root.transform.localPosition = rig.BaseLocalPos;
                    root.transform.localRotation = Quaternion.Euler(rig.BaseLocalRot);
                    root.transform.localScale = Vector3.one * 1.05f;

        // Authored 16x16 pixel art: diagonal diamond pickaxe head, dark handle with
        // metal wrap, built from one small cube per pixel.
                Color outline = new Color(0.03f, 0.16f, 0.15f);
                Color shadow = new Color(0.06f, 0.44f, 0.43f);
                Color diamond = new Color(0.11f, 0.75f, 0.72f);
                Color bevel = new Color(0.22f, 0.94f, 0.89f);
                Color core = new Color(0.55f, 0.99f, 0.96f);
                Color ink = new Color(0.16f, 0.10f, 0.03f);
                Color wood = new Color(0.36f, 0.24f, 0.09f);
                Color metal = new Color(0.54f, 0.38f, 0.15f);

                // Handle in the lower-left, tapered point in the upper-right.
                string[] px = {
                    "................",
                    "................",
                    ".....OOOOOO.....",
                    "....OBLLLLDOOK..",
                    ".....OOOOOODBKM.",
                    "..........KMKBDO",
                    ".........KMKODLO",
                    "........KMK.ODBO",
                    ".......KMK..ODBO",
                    "......KMK...ODBO",
                    ".....KMK....ODLO",
                    "....KMK.....OBSO",
                    "...KMK......OOOO",
                    "..KMKK.......OO.",
                    "..KKK...........",
                    "................"
                };

                // Each grid cell becomes a cube 0.030 on a side. Of the 256 cells, 90 are not '.',
                // so 90 cubes are built. Grid column maps to local z and grid row to local y, with
                // row 0 at the top. Every cube has local x 0, so the sprite lies flat in the
                // root's y-z plane.
                float size = 0.030f;
                for (int y = 0; y < 16; y++) {
                    string row = px[y];
                    for (int x = 0; x < 16; x++) {
                        char ch = row[x];
                        if (ch == '.') continue;

                        // A character with no case below keeps these diamond defaults. Each listed
                        // letter picks a colour and two material numbers, and the D case repeats
                        // the default colour with its own numbers.
                        Color c = diamond;
                        float met = 0.30f, smo = 0.45f;

                        if (ch == 'O') { c = outline; met = 0.18f; smo = 0.28f; }
                        else if (ch == 'B') { c = shadow; met = 0.35f; smo = 0.50f; }
                        else if (ch == 'D') { c = diamond; met = 0.45f; smo = 0.65f; }
                        else if (ch == 'L') { c = bevel; met = 0.50f; smo = 0.78f; }
                        else if (ch == 'S') { c = core; met = 0.60f; smo = 0.90f; }
                        else if (ch == 'K') { c = ink; met = 0.04f; smo = 0.14f; }
                        else if (ch == 'W') { c = wood; met = 0.04f; smo = 0.16f; }
                        else if (ch == 'M') { c = metal; met = 0.04f; smo = 0.18f; }

                        // Centring on 7.5 places the 16 cells symmetrically: column 0 maps to z
                        // -0.225, column 15 to 0.225, and row 0 to y 0.225. The y and z scales are
                        // 0.5 percent larger than the cell spacing, so neighbouring cubes overlap
                        // slightly and show no gaps.
                        float px_pos = (x - 7.5f) * size;
                        float py_pos = (7.5f - y) * size;
                        AddHpPart($"DP_Px_{y}_{x}", "box", root.transform, new Vector3(0, py_pos, px_pos), Vector3.zero, new Vector3(size, size * 1.005f, size * 1.005f), c, null, met, smo, gameShader);
                    }
                }

                // Enchant glint: thin shimmering overlay on all exposed faces of the pixel cubes.
                List<Vector3> gVerts = new List<Vector3>();
                List<Vector2> gUvs = new List<Vector2>();
                List<int> gTris = new List<int>();

                // h is the half-thickness used for the faces at ±x, and offH the half-extent used
                // within the y-z plane. Both are pushed 0.0009 past the cube surfaces so the glint
                // floats just outside them: h = 0.015 + 0.0009 = 0.0159 and offH = 0.015075 +
                // 0.0009 = 0.015975, matching the 1.005 cube scale in y and z.
                float h = size * 0.5f + 0.0009f;
                float offH = size * 0.5025f + 0.0009f;

                // Appends four corners and the two triangles (0, 1, 2) and (0, 2, 3) that make a
                // quad. The four UVs are the corners of the uv0-to-uv1 rectangle in the same
                // order, so every face of a cell shows that cell's square of texture.
                Action<Vector3, Vector3, Vector3, Vector3, Vector2, Vector2> addQuad = (v0, v1, v2, v3, uv0, uv1) => {
                    int idx = gVerts.Count;
                    gVerts.Add(v0); gVerts.Add(v1); gVerts.Add(v2); gVerts.Add(v3);
                    gUvs.Add(uv0);
                    gUvs.Add(new Vector2(uv1.x, uv0.y));
                    gUvs.Add(uv1);
                    gUvs.Add(new Vector2(uv0.x, uv1.y));
                    gTris.Add(idx); gTris.Add(idx + 1); gTris.Add(idx + 2);
                    gTris.Add(idx); gTris.Add(idx + 2); gTris.Add(idx + 3);
                };

                for (int y = 0; y < 16; y++) {
                    for (int x = 0; x < 16; x++) {
                        if (px[y][x] == '.') continue;
                        float px_pos = (x - 7.5f) * size;
                        float py_pos = (7.5f - y) * size;
                        // Each cell samples its own 1/16 square of the glint texture, with v
                        // flipped so row 0 is at the top. For column 5, row 2: uv0 = (0.3125,
                        // 0.8125) and uv1 = (0.375, 0.875).
                        Vector2 uv0 = new Vector2(x / 16f, (15 - y) / 16f);
                        Vector2 uv1 = new Vector2((x + 1) / 16f, (16 - y) / 16f);

                        // Left & Right faces
                        addQuad(new Vector3(h, py_pos - offH, px_pos - offH), new Vector3(h, py_pos + offH, px_pos - offH), new Vector3(h, py_pos + offH, px_pos + offH), new Vector3(h, py_pos - offH, px_pos + offH), uv0, uv1);
                        addQuad(new Vector3(-h, py_pos - offH, px_pos + offH), new Vector3(-h, py_pos + offH, px_pos + offH), new Vector3(-h, py_pos + offH, px_pos - offH), new Vector3(-h, py_pos - offH, px_pos - offH), uv0, uv1);
                        // Top & Bottom faces
                        if (y == 0 || px[y - 1][x] == '.') {
                            addQuad(new Vector3(-h, py_pos + offH, px_pos - offH), new Vector3(-h, py_pos + offH, px_pos + offH), new Vector3(h, py_pos + offH, px_pos + offH), new Vector3(h, py_pos + offH, px_pos - offH), uv0, uv1);
                        }
                        if (y == 15 || px[y + 1][x] == '.') {
                            addQuad(new Vector3(-h, py_pos - offH, px_pos + offH), new Vector3(-h, py_pos - offH, px_pos - offH), new Vector3(h, py_pos - offH, px_pos - offH), new Vector3(h, py_pos - offH, px_pos + offH), uv0, uv1);
                        }
                        // Near & Back faces
                        if (x == 0 || px[y][x - 1] == '.') {
                            addQuad(new Vector3(-h, py_pos - offH, px_pos - offH), new Vector3(-h, py_pos + offH, px_pos - offH), new Vector3(h, py_pos + offH, px_pos - offH), new Vector3(h, py_pos - offH, px_pos - offH), uv0, uv1);
                        }
                        if (x == 15 || px[y][x + 1] == '.') {
                            addQuad(new Vector3(h, py_pos - offH, px_pos + offH), new Vector3(h, py_pos + offH, px_pos + offH), new Vector3(-h, py_pos + offH, px_pos + offH), new Vector3(-h, py_pos - offH, px_pos + offH), uv0, uv1);
                        }
                    }
                }

                // At most 90 cells × 6 faces × 4 vertices = 2160 vertices, well below the 65535
                // limit of the default 16-bit index format.
                Mesh glintMesh = new Mesh();
                glintMesh.SetVertices(gVerts);
                glintMesh.SetUVs(0, gUvs);
                // The base UVs are copied into diamondPickaxeGlintBaseUvs, and
                // diamondPickaxeGlintAnimUvs is allocated at the same length. Both fields live
                // outside this method, so each pickaxe build replaces the arrays from the previous
                // build.
                diamondPickaxeGlintBaseUvs = gUvs.ToArray();
                diamondPickaxeGlintAnimUvs = new Vector2[gUvs.Count];
                glintMesh.SetTriangles(gTris, 0);
                // Normals are recalculated after the triangles are set, because RecalculateNormals
                // works from the triangle list.
                glintMesh.RecalculateNormals();

                GameObject glintObj = new GameObject("DP_EnchantGlint");
                glintObj.transform.SetParent(root.transform, false);
                glintObj.AddComponent<MeshFilter>().sharedMesh = glintMesh;
                MeshRenderer glintRend = glintObj.AddComponent<MeshRenderer>();
                glintRend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

                // The glint material gets the enchant texture on mainTexture and, when present, on
                // _BaseMap. The 0.55 alpha in its tint lets the cubes show through.
                Shader glintShader = Shader.Find("Sprites/Default") ?? GetColoredShader() ?? gameShader;
                Material glintMat = new Material(glintShader);
                glintMat.mainTexture = GetMinecraftEnchantGlintTex();
                if (glintMat.HasProperty("_BaseMap")) glintMat.SetTexture("_BaseMap", glintMat.mainTexture);
                Color glintEnchant = new Color(0.92f, 0.52f, 1.00f, 0.55f);
                glintMat.color = glintEnchant;
                if (glintMat.HasProperty("_BaseColor")) glintMat.SetColor("_BaseColor", glintEnchant);
                glintRend.sharedMaterial = glintMat;
                // The glint renderer is enabled only when GetGunTier reports tier 4 or higher for
                // the pickaxe, but it is added to ExtraGlowRenderers in either case.
                glintRend.enabled = GetGunTier("diamond_pickaxe") >= 4;
                rig.ExtraGlowRenderers.Add(glintRend);

                // DP_Tip at (0, 0.12, 0.20) is the pickaxe's MuzzleFlash marker.
                GameObject dp_tip = new GameObject("DP_Tip");
                dp_tip.transform.SetParent(root.transform, false);
                dp_tip.transform.localPosition = new Vector3(0.0f, 0.12f, 0.20f);
                rig.MuzzleFlash = dp_tip.transform;
                } else if (gunId == "cobblestone_offhand") {
                    // Cobblestone off-hand: a single 0.16 cube left of the camera, with the Ads
                    // pose equal to the base pose.
                    rig.BaseLocalPos = new Vector3(-0.36f, -0.34f, 0.48f);
                    rig.BaseLocalRot = new Vector3(14f, 38f, 10f);
                    rig.AdsLocalPos = rig.BaseLocalPos;
                    rig.AdsLocalRot = rig.BaseLocalRot;
                    root.transform.localPosition = rig.BaseLocalPos;
                    root.transform.localRotation = Quaternion.Euler(rig.BaseLocalRot);
                    root.transform.localScale = Vector3.one;
                    GameObject cubeObj = AddHpPart("CobbleOffhandCube", "box", root.transform, Vector3.zero, Vector3.zero, new Vector3(0.16f, 0.16f, 0.16f), Color.white, null, 0.04f, 0.12f, gameShader);
                    Renderer cr = cubeObj.GetComponent<Renderer>();
                    Texture2D cobbleTex = GetCobblestoneTex();
                    // The texture goes onto the renderer's own material only when the renderer,
                    // its material and the texture all exist; otherwise the cube keeps the
                    // material AddHpPart gave it.
                    if (cr != null && cr.material != null && cobbleTex != null) {
                        cr.material.mainTexture = cobbleTex;
                        if (cr.material.HasProperty("_BaseMap")) cr.material.SetTexture("_BaseMap", cobbleTex);
                    }
                } else if (gunId == "portal_gun") {
                    rig.BaseLocalPos = new Vector3(0.25f, -0.22f, 0.36f);
                    rig.BaseLocalRot = new Vector3(-4f, -10f, 3f);
                    rig.AdsLocalPos = new Vector3(0.10f, -0.17f, 0.34f);
                    rig.AdsLocalRot = new Vector3(-2f, -4f, 0f);
                    root.transform.localPosition = rig.BaseLocalPos;
                    root.transform.localRotation = Quaternion.Euler(rig.BaseLocalRot);
                    root.transform.localScale = Vector3.one;

                    // Portal gun: the shell parts use gameShader, while the glass, lights and
                    // glows use Sprites/Default when available. The top light, centre glow and
                    // muzzle glow are added to ExtraGlowRenderers; the glass tube is not.
                    Shader tdwShader = Shader.Find("Sprites/Default") ?? gameShader;
                    Color tdwBlue = new Color(0.92f, 0.94f, 0.95f);
                    Color tdwBlueChannel = new Color(0.82f, 0.85f, 0.88f);
                    Color tdwDark = new Color(0.11f, 0.12f, 0.14f);
                    Color tdwMetal = new Color(0.24f, 0.26f, 0.29f);
                    Color tdwBlack = new Color(0.05f, 0.05f, 0.06f);
                    Color tdwGlassTube = new Color(0.75f, 0.90f, 1.00f, 0.28f);
                    Color tdwLED = new Color(0.14f, 0.72f, 1.00f, 0.96f);

                    AddHpPart("PG_RearCarapace", "portal_gun_shell_hp", root.transform, Vector3.zero, Vector3.zero, Vector3.one, tdwBlue, null, 0.06f, 0.82f, gameShader);
                    AddHpPart("PG_TopSeam", "box", root.transform, new Vector3(0f, 0.079f, -0.090f), Vector3.zero, new Vector3(0.008f, 0.006f, 0.29f), tdwBlack, null, 0.30f, 0.30f, gameShader);
                    AddHpPart("PG_TopLedBezel", "cylinder", root.transform, new Vector3(0f, 0.078f, -0.020f), Vector3.zero, new Vector3(0.036f, 0.008f, 0.036f), tdwDark, null, 0.50f, 0.50f, gameShader);
                    GameObject tdwLedObj = AddHpPart("PG_TopLedGlow", "cylinder", root.transform, new Vector3(0f, 0.083f, -0.020f), Vector3.zero, new Vector3(0.024f, 0.004f, 0.024f), tdwLED, null, 0.10f, 1.0f, tdwShader);
                    Renderer tdwLedRend = tdwLedObj.GetComponent<Renderer>();
                    if (tdwLedRend != null && tdwLedRend.material != null) tdwLedRend.material.renderQueue = 3002;
                    rig.ExtraGlowRenderers.Add(tdwLedRend);

                    // c = -1 then 1 mirrors the cheeks, trims and cable pods; the cheek's yaw and
                    // roll flip sign with c.
                    for (int c = -1; c <= 1; c += 2) {
                        AddHpPart("PG_Cheek_" + c, "sphere", root.transform, new Vector3(c * 0.070f, 0.006f, 0.18f), new Vector3(0f, c * -12f, c * 14f), new Vector3(0.038f, 0.092f, 0.135f), tdwBlue, null, 0.08f, 0.85f, gameShader);
                        AddHpPart("PG_CheekTrim_" + c, "box", root.transform, new Vector3(c * 0.056f, 0.006f, 0.18f), new Vector3(0f, c * -12f, 0f), new Vector3(0.008f, 0.070f, 0.110f), tdwDark, null, 0.40f, 0.40f, gameShader);
                        AddHpPart("PG_CablePod_" + c, "sphere", root.transform, new Vector3(c * 0.078f, -0.008f, 0.045f), new Vector3(0f, c * 15f, 0f), new Vector3(0.034f, 0.034f, 0.055f), tdwBlueChannel, null, 0.08f, 0.78f, gameShader);
                    }

                    AddHpPart("PG_InnerBarrel", "cylinder", root.transform, new Vector3(0f, 0.004f, 0.140f), new Vector3(90f, 0f, 0f), new Vector3(0.082f, 0.18f, 0.082f), tdwMetal, null, 0.65f, 0.55f, gameShader);
                    GameObject tdwGlassObj = AddHpPart("PG_GlassTube", "cylinder", root.transform, new Vector3(0f, 0.004f, 0.125f), new Vector3(90f, 0f, 0f), new Vector3(0.094f, 0.080f, 0.094f), tdwGlassTube, null, 0.10f, 0.98f, tdwShader);
                    Renderer tdwGlassRend = tdwGlassObj.GetComponent<Renderer>();
                    // The glass gets queue 3001 and the glows 3002. Unity draws lower queues
                    // first, so the centre glow inside the tube is drawn after the glass around
                    // it.
                    if (tdwGlassRend != null && tdwGlassRend.material != null) tdwGlassRend.material.renderQueue = 3001;
                    GameObject tdwGlowObj = AddHpPart("PG_CenterGlow", "cylinder", root.transform, new Vector3(0f, 0.004f, 0.125f), new Vector3(90f, 0f, 0f), new Vector3(0.062f, 0.075f, 0.062f), tdwLED, null, 0.10f, 1.0f, tdwShader);
                    Renderer tdwGlowRend = tdwGlowObj.GetComponent<Renderer>();
                    if (tdwGlowRend != null && tdwGlowRend.material != null) tdwGlowRend.material.renderQueue = 3002;
                    rig.ExtraGlowRenderers.Add(tdwGlowRend);

                    AddHpPart("PG_EmitterCollar", "cylinder", root.transform, new Vector3(0f, 0.004f, 0.245f), new Vector3(90f, 0f, 0f), new Vector3(0.132f, 0.095f, 0.132f), tdwDark, null, 0.48f, 0.42f, gameShader);
                    AddHpPart("PG_EmitterTip", "cylinder", root.transform, new Vector3(0f, 0.004f, 0.305f), new Vector3(90f, 0f, 0f), new Vector3(0.116f, 0.035f, 0.116f), tdwDark, null, 0.52f, 0.48f, gameShader);
                    AddHpPart("PG_EmitterRing", "cylinder", root.transform, new Vector3(0f, 0.004f, 0.282f), new Vector3(90f, 0f, 0f), new Vector3(0.138f, 0.014f, 0.138f), tdwMetal, null, 0.65f, 0.55f, gameShader);

                    // Eight vents at 45 degree steps on a 0.064 circle, starting at the top: v 0
                    // at (0, 0.068), v 2 at (0.064, 0.004) and v 4 at (0, -0.060). The z rotation
                    // of -v × 45 degrees turns each vent to match its place on the circle.
                    for (int v = 0; v < 8; v++) {
                        float rot = v * 45f * Mathf.Deg2Rad;
                        AddHpPart("PG_Vent_" + v, "box", root.transform, new Vector3(Mathf.Sin(rot) * 0.064f, 0.004f + Mathf.Cos(rot) * 0.064f, 0.240f), new Vector3(0f, 0f, -v * 45f), new Vector3(0.016f, 0.010f, 0.056f), tdwBlack, null, 0.30f, 0.20f, gameShader);
                    }

                    GameObject tdwMuzzleGlow = AddHpPart("PG_MuzzleGlow", "cylinder", root.transform, new Vector3(0f, 0.004f, 0.320f), new Vector3(90f, 0f, 0f), new Vector3(0.072f, 0.006f, 0.072f), tdwLED, null, 0.10f, 1.0f, tdwShader);
                    Renderer tdwMuzzleGlowRend = tdwMuzzleGlow.GetComponent<Renderer>();
                    if (tdwMuzzleGlowRend != null && tdwMuzzleGlowRend.material != null) tdwMuzzleGlowRend.material.renderQueue = 3002;
                    rig.ExtraGlowRenderers.Add(tdwMuzzleGlowRend);

                    // Three claws sit around the barrel axis at uneven angles of 42, 250 and 145
                    // degrees. Each claw is built pointing up in its pivot's space, and the
                    // pivot's z rotation of -yAngle carries it around the axis. Array order sets
                    // the names PG_ClawPivot_0 to _2.
                    float[] yAngles = new float[] {  42f,  250f, 145f };
                    for (int i = 0; i < 3; i++) {
                        float yAngle = yAngles[i];
                        GameObject clawPivot = new GameObject("PG_ClawPivot_" + i);
                        clawPivot.transform.SetParent(root.transform, false);
                        clawPivot.transform.localPosition = new Vector3(0f, 0.004f, 0f);
                        clawPivot.transform.localRotation = Quaternion.Euler(0f, 0f, -yAngle);

                        AddHpPart("PG_ClawMount_" + i, "box", clawPivot.transform, new Vector3(0f, 0.070f, 0.260f), Vector3.zero, new Vector3(0.020f, 0.022f, 0.038f), tdwDark, null, 0.60f, 0.50f, gameShader);
                        AddHpPart("PG_ClawStrutA_" + i, "beveled_box", clawPivot.transform, new Vector3(0f, 0.098f, 0.295f), new Vector3(-42f, 0f, 0f), new Vector3(0.010f, 0.010f, 0.088f), tdwDark, null, 0.65f, 0.55f, gameShader);
                        AddHpPart("PG_ClawJoint_" + i, "cylinder", clawPivot.transform, new Vector3(0f, 0.128f, 0.330f), new Vector3(0f, 0f, 90f), new Vector3(0.016f, 0.018f, 0.016f), tdwMetal, null, 0.70f, 0.60f, gameShader);
                        AddHpPart("PG_ClawStrutB_" + i, "beveled_box", clawPivot.transform, new Vector3(0f, 0.132f, 0.365f), new Vector3(8f, 0f, 0f), new Vector3(0.009f, 0.009f, 0.075f), tdwDark, null, 0.65f, 0.55f, gameShader);
                        AddHpPart("PG_ClawTipBar_" + i, "beveled_box", clawPivot.transform, new Vector3(0f, 0.126f, 0.402f), new Vector3(-28f, 0f, 0f), new Vector3(0.010f, 0.034f, 0.012f), tdwDark, null, 0.50f, 0.50f, gameShader);
                        AddHpPart("PG_ClawTipProng_" + i, "beveled_box", clawPivot.transform, new Vector3(0f, 0.106f, 0.408f), new Vector3(18f, 0f, 0f), new Vector3(0.008f, 0.018f, 0.010f), tdwMetal, null, 0.70f, 0.60f, gameShader);

                        // Six control points give five straight hose segments per claw, each a
                        // thin cylinder centred at the midpoint of two neighbouring points.
                        Vector3[] hosePoints = new Vector3[] {
                            new Vector3(0f, 0.080f, 0.050f),
                            new Vector3(0.016f, 0.110f, 0.095f),
                            new Vector3(0.022f, 0.138f, 0.150f),
                            new Vector3(0.012f, 0.125f, 0.205f),
                            new Vector3(0f, 0.098f, 0.248f),
                            new Vector3(0f, 0.078f, 0.265f)
                        };
                        for (int h = 0; h < hosePoints.Length - 1; h++) {
                            Vector3 a = hosePoints[h];
                            Vector3 b = hosePoints[h + 1];
                            Vector3 mid = (a + b) * 0.5f;
                            Vector3 diff = b - a;
                            // LookRotation points local z along the segment, and the extra 90
                            // degrees on x first turns local y onto z, so the combined rotation
                            // lays the cylinder's y axis along the segment. The y scale is 0.56 of
                            // the segment length. For the first segment the difference is (0.016,
                            // 0.030, 0.045), its length ≈ 0.0564, y scale ≈ 0.0316, centred at
                            // (0.008, 0.095, 0.0725).
                            Quaternion rotDiff = Quaternion.LookRotation(diff.normalized) * Quaternion.Euler(90f, 0f, 0f);
                            AddHpPart("PG_Hose_" + i + "_" + h, "cylinder", clawPivot.transform, mid, rotDiff.eulerAngles, new Vector3(0.013f, diff.magnitude * 0.56f, 0.013f), tdwBlack, null, 0.25f, 0.35f, gameShader);
                        }
                    }

                    // PG_Muzzle at z 0.41 sits level with the claw tips around 0.40 to 0.41.
                    GameObject tdwMuzzle = new GameObject("PG_Muzzle");
                    tdwMuzzle.transform.SetParent(root.transform, false);
                    tdwMuzzle.transform.localPosition = new Vector3(0f, 0.004f, 0.41f);
                    rig.MuzzleFlash = tdwMuzzle.transform;
                } else if (gunId == "hookshot") {
                    // Hookshot: a side-to-side grip bar at the back with angled frame arms.
                    // Authored cuff, sleeve, cage and collar meshes run along z, with a spearhead
                    // group at the front. The Ads pose moves it toward the centre at x 0.08.
                    rig.BaseLocalPos = new Vector3(0.24f, -0.22f, 0.35f);
                    rig.BaseLocalRot = new Vector3(-6f, -14f, 6f);
                    rig.AdsLocalPos = new Vector3(0.08f, -0.17f, 0.33f);
                    rig.AdsLocalRot = new Vector3(-3f, -4f, 0f);
                    root.transform.localPosition = rig.BaseLocalPos;
                    root.transform.localRotation = Quaternion.Euler(rig.BaseLocalRot);
                    root.transform.localScale = Vector3.one;

                    Color hookSleeveBlue = new Color(0.42f, 0.56f, 0.90f);
                    Color hookSteel = new Color(0.86f, 0.88f, 0.91f);
                    Color hookDark = new Color(0.24f, 0.24f, 0.28f);
                    Color hookBlack = new Color(0.04f, 0.04f, 0.05f);
                    Color hookRed = new Color(0.56f, 0.14f, 0.14f);
                    Color hookGold = new Color(0.88f, 0.72f, 0.22f);

                    AddHpPart("HS_GripBar", "cylinder", root.transform, new Vector3(0f, 0f, -0.205f), new Vector3(0f, 0f, 90f), new Vector3(0.026f, 0.058f, 0.026f), hookRed, "grip_knurl", 0.15f, 0.30f, gameShader);
                    AddHpPart("HS_GripCollarL", "cylinder", root.transform, new Vector3(-0.058f, 0f, -0.205f), new Vector3(0f, 0f, 90f), new Vector3(0.032f, 0.009f, 0.032f), hookGold, "gold_engraved", 0.88f, 0.78f, gameShader);
                    AddHpPart("HS_GripCollarR", "cylinder", root.transform, new Vector3(0.058f, 0f, -0.205f), new Vector3(0f, 0f, 90f), new Vector3(0.032f, 0.009f, 0.032f), hookGold, "gold_engraved", 0.88f, 0.78f, gameShader);

                    AddHpPart("HS_FrameArmL1", "beveled_box", root.transform, new Vector3(-0.082f, 0f, -0.175f), new Vector3(0f, -34f, 0f), new Vector3(0.020f, 0.022f, 0.078f), hookSteel, "gunmetal", 0.72f, 0.64f, gameShader);
                    AddHpPart("HS_FrameArmR1", "beveled_box", root.transform, new Vector3(0.082f, 0f, -0.175f), new Vector3(0f, 34f, 0f), new Vector3(0.020f, 0.022f, 0.078f), hookSteel, "gunmetal", 0.72f, 0.64f, gameShader);
                    AddHpPart("HS_FrameArmL2", "beveled_box", root.transform, new Vector3(-0.068f, 0f, -0.130f), new Vector3(0f, 38f, 0f), new Vector3(0.020f, 0.022f, 0.072f), hookSteel, "gunmetal", 0.72f, 0.64f, gameShader);
                    AddHpPart("HS_FrameArmR2", "beveled_box", root.transform, new Vector3(0.068f, 0f, -0.130f), new Vector3(0f, -38f, 0f), new Vector3(0.020f, 0.022f, 0.072f), hookSteel, "gunmetal", 0.72f, 0.64f, gameShader);

                    // Authored High Poly hookshot meshes
                    AddHpPart("HS_ScallopCuff", "hookshot_cuff_hp", root.transform, Vector3.zero, Vector3.zero, Vector3.one, hookSteel, "gunmetal", 0.45f, 0.48f, gameShader);
                    AddHpPart("HS_BlueSleeve", "hookshot_sleeve_hp", root.transform, Vector3.zero, Vector3.zero, Vector3.one, Color.white, "ww_hookshot_sleeve", 0.18f, 0.42f, gameShader);
                    AddHpPart("HS_CageFlangeRear", "cylinder", root.transform, new Vector3(0f, 0f, 0.036f), new Vector3(90f, 0f, 0f), new Vector3(0.164f, 0.012f, 0.164f), hookDark, "gunmetal", 0.72f, 0.58f, gameShader);
                    AddHpPart("HS_SpoolCore", "cylinder", root.transform, new Vector3(0f, 0f, 0.090f), new Vector3(90f, 0f, 0f), new Vector3(0.108f, 0.052f, 0.108f), hookBlack, "grip_knurl", 0.25f, 0.22f, gameShader);
                    AddHpPart("HS_CageFlangeFront", "cylinder", root.transform, new Vector3(0f, 0f, 0.142f), new Vector3(90f, 0f, 0f), new Vector3(0.164f, 0.012f, 0.164f), hookDark, "gunmetal", 0.72f, 0.58f, gameShader);

                    // Authored Zig-zag Cage mesh
                    AddHpPart("HS_ChainCageZig", "hookshot_cage_zig_hp", root.transform, Vector3.zero, Vector3.zero, Vector3.one, hookSteel, "gunmetal", 0.55f, 0.56f, gameShader);

                    AddHpPart("HS_FrontCollar", "hookshot_collar_hp", root.transform, Vector3.zero, Vector3.zero, Vector3.one, hookSleeveBlue, null, 0.20f, 0.44f, gameShader);
                    AddHpPart("HS_MuzzleSilverRing", "cylinder", root.transform, new Vector3(0f, 0f, 0.214f), new Vector3(90f, 0f, 0f), new Vector3(0.092f, 0.010f, 0.092f), hookSteel, "gunmetal", 0.55f, 0.58f, gameShader);

                    // Spearhead
                    GameObject hookheadRoot = new GameObject("HS_SpearHead");
                    hookheadRoot.transform.SetParent(root.transform, false);
                    hookheadRoot.transform.localPosition = new Vector3(0f, 0f, 0.212f);
                    AddHpPart("HS_SpearMesh", "hookshot_spearhead_hp", hookheadRoot.transform, Vector3.zero, Vector3.zero, Vector3.one, hookDark, "gunmetal", 0.8f, 0.68f, gameShader);

                    // The spearhead root at z 0.212 is both SecondaryPivot and MuzzleFlash, so
                    // anything that moves that transform also moves the muzzle point.
                    rig.SecondaryPivot = hookheadRoot.transform;
                    rig.MuzzleFlash = hookheadRoot.transform;
                } else if (gunId == "awp_sniper") {
                    // AWP: the chassis and scope are authored meshes with named surfaces, and both
                    // renderers go into HeatRenderers; everything else is boxes and cylinders. The
                    // Ads pose centres the gun at x 0 and brings it 0.06 closer.
                    rig.BaseLocalPos = new Vector3(0.2f, -0.18f, 0.34f);
                    rig.BaseLocalRot = new Vector3(1.0f, -6.0f, 0.0f);
                    rig.AdsLocalPos = new Vector3(0.0f, -0.1f, 0.28f);
                    rig.AdsLocalRot = Vector3.zero;
                    root.transform.localPosition = rig.BaseLocalPos;
                    root.transform.localRotation = Quaternion.Euler(rig.BaseLocalRot);
                    root.transform.localScale = Vector3.one;

                    Color receiverBlack = new Color(0.11f,0.12f,0.14f);
                    Color metalGray = new Color(0.17f,0.18f,0.21f);
                    Color brushedSteel = new Color(0.72f,0.76f,0.82f);
                    Color lensCyan = new Color(0.05f,0.22f,0.38f,0.96f);
                    GameObject awpChassis = AddHpPart("AWP_Chassis", "awp_chassis_hp", root.transform, Vector3.zero, Vector3.zero, Vector3.one, Color.white, "awp_hyperbeast", 0.68f, 0.72f, gameShader);
                    Renderer awpChassisRenderer = awpChassis.GetComponent<Renderer>();
                    if (awpChassisRenderer != null) rig.HeatRenderers.Add(awpChassisRenderer);
                    AddHpPart("AWP_Buttpad", "beveled_box", root.transform, new Vector3(0f,-0.036f,-0.366f), Vector3.zero, new Vector3(0.052f,0.118f,0.026f), receiverBlack, "grip_knurl", 0.10f, 0.18f, gameShader);
                    AddHpPart("AWP_CheekRest", "beveled_box", root.transform, new Vector3(0f,0.030f,-0.26f), Vector3.zero, new Vector3(0.050f,0.020f,0.155f), metalGray, "gunmetal", 0.25f, 0.35f, gameShader);
                    AddHpPart("AWP_TriggerGuardB", "beveled_box", root.transform, new Vector3(0f,-0.056f,-0.082f), Vector3.zero, new Vector3(0.014f,0.008f,0.052f), receiverBlack, "gunmetal", 0.65f, 0.50f, gameShader);
                    AddHpPart("AWP_TriggerGuardF", "beveled_box", root.transform, new Vector3(0f,-0.040f,-0.058f), new Vector3(-22f,0,0), new Vector3(0.014f,0.034f,0.008f), receiverBlack, "gunmetal", 0.65f, 0.50f, gameShader);
                    AddHpPart("AWP_Trigger", "beveled_box", root.transform, new Vector3(0f,-0.038f,-0.084f), new Vector3(22f,0,0), new Vector3(0.006f,0.022f,0.007f), brushedSteel, "gunmetal", 0.85f, 0.72f, gameShader);

                    // Low cross pins along the chassis.
                    float[] yCoords = { -0.31f, -0.20f, -0.07f, 0.28f };
                    // Despite the array's name, these values are z positions along the chassis.
                    // Each pin is a cylinder turned 90 degrees on z, so it crosses the stock from
                    // side to side.
                    for (int r = 0; r < yCoords.Length; r++) {
                        AddHpPart("AWP_Pin" + r, "cylinder", root.transform, new Vector3(0f, 0.004f, yCoords[r]), new Vector3(0.0f,0.0f,90.0f), new Vector3(0.008f,0.0265f,0.008f), brushedSteel, "gunmetal", 0.85f, 0.78f, gameShader);
                    }

                    // The magazine is tilted 8 degrees, and its floor plate is a child, so the
                    // plate's offset and scale count in the magazine's scaled space. The magazine
                    // is the reload part, with its pose read back right after creation.
                    GameObject awpMagRoot = AddHpPart("AWP_Mag", "beveled_box", root.transform, new Vector3(0f,-0.062f,0.030f), new Vector3(8f,0,0), new Vector3(0.036f,0.058f,0.082f), metalGray, "gunmetal", 0.55f, 0.48f, gameShader);
                    AddHpPart("AWP_MagFloor", "beveled_box", awpMagRoot.transform, new Vector3(0f,-0.030f,0f), Vector3.zero, new Vector3(0.040f,0.010f,0.088f), receiverBlack, "gunmetal", 0.45f, 0.40f, gameShader);
                    rig.ReloadPart = awpMagRoot.transform; rig.ReloadPartOrigPos = awpMagRoot.transform.localPosition; rig.ReloadPartOrigRot = awpMagRoot.transform.localRotation;
        // Bipod under the barrel
                    AddHpPart("AWP_BipodMount", "beveled_box", root.transform, new Vector3(0f,-0.026f,0.340f), Vector3.zero, new Vector3(0.028f,0.018f,0.036f), receiverBlack, "gunmetal", 0.7f, 0.55f, gameShader);
                    AddHpPart("AWP_BipodLegL", "cylinder", root.transform, new Vector3(-0.018f,-0.030f,0.250f), new Vector3(90f,0,0), new Vector3(0.011f,0.175f,0.011f), receiverBlack, "gunmetal", 0.7f, 0.55f, gameShader);
                    AddHpPart("AWP_BipodLegR", "cylinder", root.transform, new Vector3(0.018f,-0.030f,0.250f), new Vector3(90f,0,0), new Vector3(0.011f,0.175f,0.011f), receiverBlack, "gunmetal", 0.7f, 0.55f, gameShader);
                    AddHpPart("AWP_BipodFootL", "cylinder", root.transform, new Vector3(-0.018f,-0.030f,0.160f), new Vector3(90f,0,0), new Vector3(0.016f,0.020f,0.016f), metalGray, "grip_knurl", 0.2f, 0.25f, gameShader);
                    AddHpPart("AWP_BipodFootR", "cylinder", root.transform, new Vector3(0.018f,-0.030f,0.160f), new Vector3(90f,0,0), new Vector3(0.016f,0.020f,0.016f), metalGray, "grip_knurl", 0.2f, 0.25f, gameShader);
                    AddHpPart("AWP_ReceiverBase", "beveled_box", root.transform, new Vector3(0f,0.034f,-0.005f), Vector3.zero, new Vector3(0.044f,0.024f,0.225f), receiverBlack, "gunmetal", 0.75f, 0.62f, gameShader);
                    AddHpPart("AWP_ReceiverTop", "cylinder", root.transform, new Vector3(0f,0.046f,-0.005f), new Vector3(90f,0,0), new Vector3(0.043f,0.112f,0.043f), receiverBlack, "gunmetal", 0.75f, 0.62f, gameShader);
                    AddHpPart("AWP_BoltBody", "cylinder", root.transform, new Vector3(0.010f,0.042f,0.010f), new Vector3(90f,0,0), new Vector3(0.022f,0.044f,0.022f), brushedSteel, "gunmetal", 0.88f, 0.78f, gameShader);
                    AddHpPart("AWP_Rail", "beveled_box", root.transform, new Vector3(0f,0.068f,0.015f), Vector3.zero, new Vector3(0.024f,0.010f,0.175f), metalGray, "gunmetal", 0.7f, 0.58f, gameShader);
                    AddHpPart("AWP_Barrel", "cylinder", root.transform, new Vector3(0f,0.040f,0.390f), new Vector3(90f,0,0), new Vector3(0.030f,0.285f,0.030f), receiverBlack, "gunmetal", 0.78f, 0.64f, gameShader);
                    AddHpPart("AWP_MuzzleCollar", "cylinder", root.transform, new Vector3(0f,0.040f,0.665f), new Vector3(90f,0,0), new Vector3(0.036f,0.020f,0.036f), metalGray, "gunmetal", 0.75f, 0.62f, gameShader);
                    AddHpPart("AWP_MuzzleBrake", "beveled_box", root.transform, new Vector3(0f,0.040f,0.698f), Vector3.zero, new Vector3(0.040f,0.038f,0.056f), receiverBlack, "gunmetal", 0.78f, 0.65f, gameShader);
                    AddHpPart("AWP_MuzzleBore", "cylinder", root.transform, new Vector3(0f,0.040f,0.727f), new Vector3(90f,0,0), new Vector3(0.018f,0.006f,0.018f), Color.black, null, 0f, 0f, gameShader);
                    // The bolt arm and knob hang off a pivot beside the receiver at (0.022, 0.040,
                    // -0.068). It is stored as SecondaryPivot, so rotating it turns both pieces
                    // about that point.
                    GameObject boltP = new GameObject("AWP_BoltPivot");
                    boltP.transform.SetParent(root.transform,false); boltP.transform.localPosition = new Vector3(0.022f,0.040f,-0.068f);
                    AddHpPart("AWP_BoltArm", "cylinder", boltP.transform, new Vector3(0.022f,-0.010f,-0.006f), new Vector3(-14f,0,-114f), new Vector3(0.011f,0.026f,0.011f), receiverBlack, "gunmetal", 0.85f, 0.74f, gameShader);
                    AddHpPart("AWP_BoltKnob", "sphere", boltP.transform, new Vector3(0.046f,-0.021f,-0.012f), Vector3.zero, new Vector3(0.026f,0.026f,0.026f), receiverBlack, "gunmetal", 0.82f, 0.7f, gameShader);
                    rig.SecondaryPivot = boltP.transform;
                    AddHpPart("AWP_ScopeBase1", "beveled_box", root.transform, new Vector3(0f,0.078f,-0.032f), Vector3.zero, new Vector3(0.026f,0.018f,0.022f), receiverBlack, "gunmetal", 0.7f, 0.55f, gameShader);
                    AddHpPart("AWP_ScopeBase2", "beveled_box", root.transform, new Vector3(0f,0.078f,0.068f), Vector3.zero, new Vector3(0.026f,0.018f,0.022f), receiverBlack, "gunmetal", 0.7f, 0.55f, gameShader);
                    AddHpPart("AWP_ScopeRing1", "cylinder", root.transform, new Vector3(0f,0.108f,-0.032f), new Vector3(90f,0,0), new Vector3(0.044f,0.020f,0.044f), receiverBlack, "gunmetal", 0.72f, 0.6f, gameShader);
                    AddHpPart("AWP_ScopeRing2", "cylinder", root.transform, new Vector3(0f,0.108f,0.068f), new Vector3(90f,0,0), new Vector3(0.044f,0.020f,0.044f), receiverBlack, "gunmetal", 0.72f, 0.6f, gameShader);
                    GameObject awpScope = AddHpPart("AWP_ScopeBody", "awp_scope_hp", root.transform, new Vector3(0f,0.108f,0f), Vector3.zero, Vector3.one, Color.white, "awp_hyperbeast_scope", 0.64f, 0.66f, gameShader);
                    Renderer awpScopeRenderer = awpScope.GetComponent<Renderer>();
                    if (awpScopeRenderer != null) rig.HeatRenderers.Add(awpScopeRenderer);
                    AddHpPart("AWP_ScopeTurretTop", "cylinder", root.transform, new Vector3(0f,0.132f,0.018f), Vector3.zero, new Vector3(0.022f,0.020f,0.022f), metalGray, "gunmetal", 0.75f, 0.62f, gameShader);
                    AddHpPart("AWP_ScopeTurretSide", "cylinder", root.transform, new Vector3(0.024f,0.108f,0.018f), new Vector3(0f,0f,90f), new Vector3(0.020f,0.018f,0.020f), metalGray, "gunmetal", 0.75f, 0.62f, gameShader);
                    AddHpPart("AWP_ScopeLensRear", "cylinder", root.transform, new Vector3(0f,0.108f,-0.125f), new Vector3(90f,0,0), new Vector3(0.046f,0.004f,0.046f), lensCyan, null, 0.25f, 0.98f, gameShader);
            // The muzzle marker sits at z 0.735, just past the bore disc at 0.727.
            GameObject awpMuzzle = new GameObject("AWP_Muzzle"); awpMuzzle.transform.SetParent(root.transform,false); awpMuzzle.transform.localPosition=new Vector3(0f,0.040f,0.735f); rig.MuzzleFlash=awpMuzzle.transform;
                } else if (gunId == "handsome_jack") {
                // Handsome_jack: a lever-action model built from authored hj_henry meshes at the
                // origin plus detail boxes. Both poses have zero rotation, and the Ads pose
                // centres the gun at x 0.
                rig.BaseLocalPos = new Vector3(0.22f,-0.21f,0.50f); rig.BaseLocalRot = Vector3.zero; rig.AdsLocalPos = new Vector3(0f,-0.145f,0.42f); rig.AdsLocalRot = Vector3.zero;
                root.transform.localPosition = rig.BaseLocalPos; root.transform.localRotation = Quaternion.Euler(rig.BaseLocalRot); root.transform.localScale = Vector3.one;
                Color walnut = new Color(0.36f,0.15f,0.07f), walnutDark=new Color(0.22f,0.11f,0.05f);
                Color gunmetalBlue = new Color(0.14f, 0.16f, 0.21f);
                Color brushedSteel = new Color(0.80f, 0.83f, 0.88f);
                Color brightBrass = new Color(0.92f, 0.72f, 0.24f);
                Color polishedBrass = new Color(1.00f, 0.84f, 0.34f);
                // Carved walnut and brass geometry with a pivoting lever and hammer.
                AddHpPart("HJ_WalnutStock","hj_henry_stock_hp",root.transform,Vector3.zero,Vector3.zero,Vector3.one,walnut,"wood_grain",0.14f,0.48f,gameShader);
                AddHpPart("HJ_Buttplate","hj_henry_buttplate_hp",root.transform,Vector3.zero,Vector3.zero,Vector3.one,brightBrass,"gold_engraved",0.86f,.82f,gameShader);
                AddHpPart("HJ_Receiver","hj_henry_receiver_hp",root.transform,Vector3.zero,Vector3.zero,Vector3.one,brightBrass,"gold_engraved",0.88f,.84f,gameShader);
                AddHpPart("HJ_ReceiverPlateL","beveled_box",root.transform,new Vector3(-0.0215f,0.014f,-0.002f),Vector3.zero,new Vector3(0.003f,0.036f,0.128f),polishedBrass,"gold_engraved",0.9f,0.86f,gameShader);
                AddHpPart("HJ_ReceiverPlateR","beveled_box",root.transform,new Vector3(0.0215f,0.014f,-0.002f),Vector3.zero,new Vector3(0.003f,0.036f,0.128f),polishedBrass,"gold_engraved",0.9f,0.86f,gameShader);
                GameObject carrierSlot = AddHpPart("HJ_CarrierSlot","beveled_box",root.transform,new Vector3(0f,0.042f,0.006f),Vector3.zero,new Vector3(0.017f,0.008f,0.122f),polishedBrass,"gold_engraved",0.86f,0.80f,gameShader);
                GameObject hammerPivot = new GameObject("HJ_HammerPivot"); hammerPivot.transform.SetParent(root.transform,false); hammerPivot.transform.localPosition=new Vector3(0f,0.036f,-0.072f);
                AddHpPart("HJ_Hammer","hj_henry_hammer_hp",hammerPivot.transform,Vector3.zero,Vector3.zero,Vector3.one,gunmetalBlue,"gunmetal",0.84f,0.76f,gameShader);
                // ExtraAnimParts gets two entries in this order: the hammer pivot first, then the
                // carrier slot part. So index 0 is the hammer and index 1 is the carrier.
                rig.ExtraAnimParts.Add(hammerPivot.transform);rig.ExtraAnimParts.Add(carrierSlot.transform);
                AddHpPart("HJ_Barrel","hj_henry_barrel_hp",root.transform,Vector3.zero,Vector3.zero,Vector3.one,gunmetalBlue,"gunmetal",0.84f,0.74f,gameShader);
                AddHpPart("HJ_MagTube","hj_henry_magtube_hp",root.transform,Vector3.zero,Vector3.zero,Vector3.one,gunmetalBlue,"gunmetal",0.82f,0.72f,gameShader);
                AddHpPart("HJ_MagFollowerSlot","beveled_box",root.transform,new Vector3(0f,-0.001f,0.560f),Vector3.zero,new Vector3(0.006f,0.004f,0.220f),brightBrass,"gold_engraved",0.85f,.78f,gameShader);
                AddHpPart("HJ_MuzzleBand","beveled_box",root.transform,new Vector3(0f,0.021f,0.676f),Vector3.zero,new Vector3(0.028f,0.046f,0.016f),gunmetalBlue,"gunmetal",0.80f,0.7f,gameShader);
                AddHpPart("HJ_RearSight","beveled_box",root.transform,new Vector3(0f,0.049f,0.16f),new Vector3(-6,0f,0f),new Vector3(0.018f,0.011f,0.036f),gunmetalBlue,"gunmetal",0.78f,0.68f,gameShader);
                AddHpPart("HJ_FrontBeadBase","beveled_box",root.transform,new Vector3(0f,0.049f,0.672f),Vector3.zero,new Vector3(0.006f,0.012f,0.016f),gunmetalBlue,"gunmetal",0.84f,0.76f,gameShader);
                AddHpPart("HJ_FrontBeadGold","sphere",root.transform,new Vector3(0f,0.056f,0.674f),Vector3.zero,new Vector3(0.006f,0.006f,0.006f),polishedBrass,"gold_engraved",.92f,.88f,gameShader);
                // Open loop trigger guard.
                AddHpPart("HJ_TriggerRing","torus",root.transform,new Vector3(0f,-0.025f,-0.048f),new Vector3(0f,0f,90f),new Vector3(0.016f,0.011f,0.016f),brightBrass,"gold_engraved",0.86f,.8f,gameShader);
                AddHpPart("HJ_Trigger","beveled_box",root.transform,new Vector3(0f,-0.022f,-0.047f),new Vector3(14,0,0),new Vector3(0.004f,0.012f,0.005f),polishedBrass,"gold_engraved",0.88f,.82f,gameShader);
                // The lever loop hangs from its own pivot below the receiver and is stored as
                // SecondaryPivot, separate from the hammer, so each can be moved on its own.
                GameObject leverPivot = new GameObject("HJ_LeverPivot");leverPivot.transform.SetParent(root.transform,false);leverPivot.transform.localPosition=new Vector3(0f,-0.012f,-0.015f);
                AddHpPart("HJ_LeverLoop","hj_henry_lever_hp",leverPivot.transform,Vector3.zero,Vector3.zero,Vector3.one,brightBrass,"gold_engraved",0.86f,0.8f,gameShader);
                rig.SecondaryPivot = leverPivot.transform;
                GameObject hjRound = new GameObject("HJ_ReloadRound"); hjRound.transform.SetParent(root.transform,false); hjRound.transform.localPosition=new Vector3(0f,0.045f,0.006f);
                AddHpPart("HJ_RoundCase","cylinder",hjRound.transform,new Vector3(0f,0f,-0.006f),new Vector3(90f,0,0),new Vector3(0.011f,0.016f,0.011f),polishedBrass,"gold_engraved",0.9f,.85f,gameShader);
                AddHpPart("HJ_RoundTip","cylinder",hjRound.transform,new Vector3(0f,0f,0.015f),new Vector3(90f,0,0),new Vector3(0.009f,0.007f,0.009f),new Color(0.84f,0.44f,0.16f),"gunmetal",0.85f,0.78f,gameShader);
                // The round is built at (0, 0.045, 0.006), beside the carrier slot at (0, 0.042,
                // 0.006), then hidden. Its start pose is recorded so the round can be shown, moved
                // during a reload and put back.
                hjRound.SetActive(false); rig.ReloadPart=hjRound.transform; rig.ReloadPartOrigPos=hjRound.transform.localPosition; rig.ReloadPartOrigRot=hjRound.transform.localRotation;
                // Leather sling between the brass front swivel and the rear loop.
                AddHpPart("HJ_SlingSwivelFront","cylinder",root.transform,new Vector3(0f,-0.004f,0.340f),Vector3.zero,new Vector3(0.011f,0.009f,0.011f),brightBrass,"gold_engraved",0.86f,0.78f,gameShader);
                AddHpPart("HJ_SlingLoopRear","beveled_box",root.transform,new Vector3(-0.023f,-0.040f,-0.300f),Vector3.zero,new Vector3(0.007f,0.016f,0.024f),brightBrass,"gold_engraved",0.86f,0.78f,gameShader);
                AddHpPart("HJ_LeatherSling","hj_henry_sling_hp",root.transform,Vector3.zero,Vector3.zero,Vector3.one,walnutDark,"grip_knurl",0.08f,0.28f,gameShader);
                // The muzzle marker sits at z 0.700, just ahead of the muzzle band at 0.676.
                GameObject hjMuzzle = new GameObject("HJ_Muzzle"); hjMuzzle.transform.SetParent(root.transform,false); hjMuzzle.transform.localPosition=new Vector3(0f,0.032f,0.700f); rig.MuzzleFlash=hjMuzzle.transform;
    } else if (gunId == "master_sword") {
                    // Master sword: no pose is set, so the default pose and 0.78 scale apply. All
                    // parts hang from MS_Pivot, and the blade is built along the pivot's y, from
                    // the pommel at -0.145 to the tip at 0.495.
                    Color sageBlue = new Color(0.24f,0.34f,0.78f), brassGold=new Color(0.96f,0.80f,0.24f), emeraldGreen=new Color(0.12f,0.42f,0.24f), polishedStainless=new Color(0.84f,0.91f,0.99f), glowCyan=new Color(0.56f,0.80f,1f), zeldaGold=new Color(1f,0.86f,0.16f);
                    // The pivot's 52 degree tilt on x leans the whole sword forward as one piece,
                    // since every part below is its child.
                    GameObject pivot=new GameObject("MS_Pivot"); pivot.transform.SetParent(root.transform,false); pivot.transform.localPosition=new Vector3(0f,-0.050f,0.050f); pivot.transform.localRotation=Quaternion.Euler(52f,0f,0f);
                    AddHpPart("MS_Pommel","sphere",pivot.transform,new Vector3(0,-0.145f,0),Vector3.zero,new Vector3(0.034f,0.034f,0.034f),sageBlue,"gold_engraved",0.84f,.78f,gameShader);
                    AddHpPart("MS_PommelRing","cylinder",pivot.transform,new Vector3(0,-0.125f,0),Vector3.zero,new Vector3(0.036f,0.012f,0.036f),brassGold,"gold_engraved",0.9f,.85f,gameShader);
                    AddHpPart("MS_Grip","cylinder",pivot.transform,new Vector3(0,-0.055f,0),Vector3.zero,new Vector3(0.025f,0.125f,0.028f),emeraldGreen,"grip_knurl",0.25f,.45f,gameShader);
                    AddHpPart("MS_GuardCore","beveled_box",pivot.transform,new Vector3(0,0.020f,0f),Vector3.zero,new Vector3(0.088f,0.028f,0.036f),sageBlue,"gold_engraved",0.86f,.80f,gameShader);
                    AddHpPart("MS_GuardWingL","beveled_box",pivot.transform,new Vector3(-0.082f,0.044f,0),new Vector3(0,0,-24),new Vector3(0.095f,0.024f,0.028f),sageBlue,"gold_engraved",0.86f,.80f,gameShader);
                    AddHpPart("MS_GuardWingR","beveled_box",pivot.transform,new Vector3(0.082f,0.044f,0),new Vector3(0,0,24),new Vector3(0.095f,0.024f,0.028f),sageBlue,"gold_engraved",0.86f,.80f,gameShader);
                    AddHpPart("MS_GuardTipL","beveled_box",pivot.transform,new Vector3(-0.122f,0.072f,0),new Vector3(0,0,-42),new Vector3(0.036f,0.018f,0.022f),sageBlue,"gold_engraved",0.88f,.82f,gameShader);
                    AddHpPart("MS_GuardTipR","beveled_box",pivot.transform,new Vector3(0.122f,0.072f,0),new Vector3(0,0,42),new Vector3(0.036f,0.018f,0.022f),sageBlue,"gold_engraved",0.88f,.82f,gameShader);
                    AddHpPart("MS_CenterGem","sphere",pivot.transform,new Vector3(0,0.020f,0.018f),Vector3.zero,new Vector3(0.020f,0.020f,0.012f),zeldaGold,"gold_engraved",0.95f,.92f,gameShader);
                    AddHpPart("MS_CenterGemBack","sphere",pivot.transform,new Vector3(0,0.020f,-0.018f),Vector3.zero,new Vector3(0.020f,0.020f,0.012f),zeldaGold,"gold_engraved",0.95f,.92f,gameShader);
                    AddHpPart("MS_Ricasso","beveled_box",pivot.transform,new Vector3(0,0.068f,0),Vector3.zero,new Vector3(0.064f,0.072f,0.014f),polishedStainless,"gunmetal",0.92f,.88f,gameShader);
                    AddHpPart("MS_Triforce","beveled_box",pivot.transform,new Vector3(0,0.072f,0.008f),new Vector3(0,0,45),new Vector3(0.020f,0.020f,0.004f),brassGold,"gold_engraved",0.95f,.90f,gameShader);
                    AddHpPart("MS_BladeMid","beveled_box",pivot.transform,new Vector3(0,0.280f,0),Vector3.zero,new Vector3(0.044f,0.360f,0.011f),polishedStainless,"gunmetal",0.94f,.9f,gameShader);
                    AddHpPart("MS_BladeSpine","beveled_box",pivot.transform,new Vector3(0,0.290f,0f),Vector3.zero,new Vector3(0.014f,0.380f,0.015f),glowCyan,"gunmetal",0.96f,.94f,gameShader);
                    AddHpPart("MS_BladeTip","beveled_box",pivot.transform,new Vector3(0,0.495f,0),new Vector3(0,0,45),new Vector3(0.030f,0.030f,0.009f),polishedStainless,"gunmetal",0.96f,.94f,gameShader);
                    // The muzzle marker is also a child of the pivot, at y 0.500, so it follows
                    // the blade's tilt.
                    GameObject msMuzzle=new GameObject("MS_Muzzle"); msMuzzle.transform.SetParent(pivot.transform,false); msMuzzle.transform.localPosition=new Vector3(0f,0.500f,0f); rig.MuzzleFlash=msMuzzle.transform;
    } else if (gunId == "hylian_shield") {
                    // Shield: sets position and rotation for both poses but not scale, so the root
                    // keeps the 0.78 scale from the default branch. It sits left of the camera,
                    // and its Ads pose moves it to x -0.08, nearer the centre.
                    rig.BaseLocalPos = new Vector3(-0.34f,-0.22f,0.42f); rig.BaseLocalRot = new Vector3(6f,26f,-8f); rig.AdsLocalPos = new Vector3(-0.08f,-0.08f,0.38f); rig.AdsLocalRot = new Vector3(4f,6f,0f);
                    root.transform.localPosition = rig.BaseLocalPos; root.transform.localRotation = Quaternion.Euler(rig.BaseLocalRot);
                    Color shieldBlue=new Color(0.10f,0.22f,0.62f), silverWhite=new Color(0.76f,0.80f,0.86f), goldenYellow=new Color(0.98f,0.82f,0.18f), crestRed=new Color(0.78f,0.14f,0.16f);
                    // Upright heater shield with a silver rim, gold triangles and a red winged crest.
                    AddHpPart("HS_FaceMain","beveled_box",root.transform,new Vector3(0,0.020f,0),Vector3.zero,new Vector3(0.240f,0.240f,0.022f),shieldBlue,"gunmetal",0.50f,0.45f,gameShader);
                    // The face is a square plus the same kind of box turned 45 degrees below it,
                    // which gives a pointed bottom. The rim pieces follow the square's three sides
                    // and the two 45 degree lower edges.
                    AddHpPart("HS_FaceTip","beveled_box",root.transform,new Vector3(0,-0.100f,0),new Vector3(0,0,45),new Vector3(0.170f,0.170f,0.022f),shieldBlue,"gunmetal",0.50f,0.45f,gameShader);
                    AddHpPart("HS_RimTop","beveled_box",root.transform,new Vector3(0,0.145f,0.004f),Vector3.zero,new Vector3(0.260f,0.024f,0.028f),silverWhite,"gunmetal",0.88f,.85f,gameShader);
                    AddHpPart("HS_RimL","beveled_box",root.transform,new Vector3(-0.125f,0.020f,0.004f),Vector3.zero,new Vector3(0.024f,0.240f,0.028f),silverWhite,"gunmetal",0.88f,.85f,gameShader);
                    AddHpPart("HS_RimR","beveled_box",root.transform,new Vector3(0.125f,0.020f,0.004f),Vector3.zero,new Vector3(0.024f,0.240f,0.028f),silverWhite,"gunmetal",0.88f,.85f,gameShader);
                    AddHpPart("HS_RimBotL","beveled_box",root.transform,new Vector3(-0.066f,-0.155f,0.004f),new Vector3(0,0,-45),new Vector3(0.180f,0.024f,0.028f),silverWhite,"gunmetal",0.88f,.85f,gameShader);
                    AddHpPart("HS_RimBotR","beveled_box",root.transform,new Vector3(0.066f,-0.155f,0.004f),new Vector3(0,0,45),new Vector3(0.180f,0.024f,0.028f),silverWhite,"gunmetal",0.88f,.85f,gameShader);
                    // The emblem pieces sit at z -0.013, just in front of the face, whose 0.022
                    // thickness reaches -0.011, so they lie on the face's -z side.
                    AddHpPart("HS_TriTop","beveled_box",root.transform,new Vector3(0f,0.095f,-0.013f),new Vector3(0,0,45),new Vector3(0.022f,0.022f,0.006f),goldenYellow,"gold_engraved",0.94f,.90f,gameShader);
                    AddHpPart("HS_TriL","beveled_box",root.transform,new Vector3(-0.018f,0.068f,-0.013f),new Vector3(0,0,45),new Vector3(0.022f,0.022f,0.006f),goldenYellow,"gold_engraved",0.94f,.90f,gameShader);
                    AddHpPart("HS_TriR","beveled_box",root.transform,new Vector3(0.018f,0.068f,-0.013f),new Vector3(0,0,45),new Vector3(0.022f,0.022f,0.006f),goldenYellow,"gold_engraved",0.94f,.90f,gameShader);
                    AddHpPart("HS_CrestBody","beveled_box",root.transform,new Vector3(0f,-0.015f,-0.013f),new Vector3(0,0,45),new Vector3(0.042f,0.042f,0.006f),crestRed,"gold_engraved",0.72f,.55f,gameShader);
                    AddHpPart("HS_CrestWingL","beveled_box",root.transform,new Vector3(-0.056f,0.004f,-0.013f),new Vector3(0,0,18),new Vector3(0.070f,0.022f,0.006f),crestRed,"gold_engraved",0.72f,.55f,gameShader);
                    AddHpPart("HS_CrestWingR","beveled_box",root.transform,new Vector3(0.056f,0.004f,-0.013f),new Vector3(0,0,-18),new Vector3(0.070f,0.022f,0.006f),crestRed,"gold_engraved",0.72f,.55f,gameShader);
                    AddHpPart("HS_CrestTail","beveled_box",root.transform,new Vector3(0f,-0.095f,-0.013f),new Vector3(0,0,45),new Vector3(0.022f,0.052f,0.006f),silverWhite,"gunmetal",0.90f,.85f,gameShader);
                } else if (gunId == "harpoon_fish") {
                    // Harpoon fish: keeps the default pose and 0.78 scale. The body is two
                    // stretched spheres, the bill a cylinder forward at z 0.235, and the tail two
                    // boxes tilted ±28 degrees. The MuzzleFlash marker is at z 0.340, ahead of the
                    // bill's centre.
                    Color silverSide=new Color(0.72f,0.80f,0.90f), darkBlue=new Color(0.20f,0.30f,0.48f), redTail=new Color(0.95f,0.22f,0.30f), golden=new Color(0.92f,0.68f,0.24f);
                    AddHpPart("HF_Torso","sphere",root.transform,new Vector3(0,0.010f,0.020f),Vector3.zero,new Vector3(0.056f,0.072f,0.260f),silverSide,"gunmetal",0.72f,.78f,gameShader);
                    AddHpPart("HF_DorsalBack","sphere",root.transform,new Vector3(0,0.028f,0.030f),Vector3.zero,new Vector3(0.046f,0.042f,0.230f),darkBlue,"gunmetal",0.75f,.8f,gameShader);
                    AddHpPart("HF_Bill","cylinder",root.transform,new Vector3(0f,0.016f,0.235f),new Vector3(90f,0f,0f),new Vector3(0.014f,0.145f,0.014f),redTail,"gold_engraved",0.88f,.85f,gameShader);
                    AddHpPart("HF_DorsalFin","beveled_box",root.transform,new Vector3(0,0.068f,0.020f),new Vector3(-22,0,0),new Vector3(0.008f,0.068f,0.080f),redTail,"gold_engraved",0.6f,.65f,gameShader);
                    AddHpPart("HF_TailTop","beveled_box",root.transform,new Vector3(0,0.032f,-0.145f),new Vector3(28,0,0),new Vector3(0.008f,0.062f,0.055f),golden,"gold_engraved",0.65f,.7f,gameShader);
                    AddHpPart("HF_TailBot","beveled_box",root.transform,new Vector3(0,-0.016f,-0.145f),new Vector3(-28,0,0),new Vector3(0.008f,0.062f,0.055f),golden,"gold_engraved",0.65f,.7f,gameShader);
                    AddHpPart("HF_EyeL","sphere",root.transform,new Vector3(-0.022f,0.024f,0.098f),Vector3.zero,new Vector3(0.014f,0.014f,0.014f),golden,"gold_engraved",0.9f,.9f,gameShader);
                    AddHpPart("HF_EyeR","sphere",root.transform,new Vector3(0.022f,0.024f,0.098f),Vector3.zero,new Vector3(0.014f,0.014f,0.014f),golden,"gold_engraved",0.9f,.9f,gameShader);
                    GameObject fishMuzzle = new GameObject("HF_Muzzle"); fishMuzzle.transform.SetParent(root.transform, false); fishMuzzle.transform.localPosition = new Vector3(0f, 0.016f, 0.340f); rig.MuzzleFlash = fishMuzzle.transform;
                }
        }
        // Every path except the handgun's early return ends here. The rig carries whatever pose
        // and transforms the chosen branch set, and fields that branch did not touch keep the
        // values the rig started with.
        return rig;
    }
}
    }
}
