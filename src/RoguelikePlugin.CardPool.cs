/*
 * Builds the fixed catalogue of roguelike cards in the shared allCards list: InitializeCardPool
 * empties the list, then creates each CardDefinition and appends it in a fixed order. Every card
 * gets its id, display name, subtitle, rarity, benefit text, drawback text, category and a boolean
 * flag through the constructor. Its numeric stat fields and optional tags are assigned before it
 * is added. Percent effects are stored as fractions, so 0.18f means 18%, while health, heal, cash
 * and mana amounts are flat values. Because the list is cleared first, calling the method again
 * rebuilds the same pool instead of appending a second copy, and readers of allCards see the cards
 * in insertion order.
 */
using UnityEngine;
using BepInEx;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// The method is static, so allCards must be a static member of this partial plugin class.
        /// It takes no input and returns nothing; its only effect is the contents of allCards.
        /// Entries run Common, Uncommon, Rare, Epic and Legendary up to Avatar of War. After that
        /// the rarities are mixed, so a card's position in the list does not indicate its rarity.
        /// </summary>
        private static void InitializeCardPool()
        {
            // Without this Clear, a second call would append every card again, leaving repeated
            // ids side by side in the pool.
            allCards.Clear();
            // Constructor arguments, in order: id, display name, subtitle, rarity, benefit text,
            // drawback text, category and the flag. The strings and the stat fields are written
            // separately, so they agree only where they are kept in step. Here "+18% Walk & Sprint
            // Speed" corresponds to both MoveSpeedDelta and SprintSpeedDelta being 0.18f, because
            // walk and sprint are separate fields.
            CardDefinition cSwiftStride = new CardDefinition("swift_stride", "Swift Stride", "Lightweight Trekking Boots", CardRarity.Common, "+18% Walk & Sprint Speed", "-8% Reel Speed", "Mobility", false);
            // 0.18f is the fractional form of the 18% in the benefit text; the same scale holds
            // for every field whose name ends in Delta in this method, apart from the flat health
            // and mana amounts.
            cSwiftStride.MoveSpeedDelta = 0.18f;
            cSwiftStride.SprintSpeedDelta = 0.18f;
            // Drawbacks on speed-style stats are negative fractions, so -0.08f is the "-8% Reel
            // Speed" cost.
            cSwiftStride.ReelSpeedDelta = -0.08f;
            allCards.Add(cSwiftStride);

            // BiteRateDelta is positive for faster bites, so 0.22f is the "+22% Faster Fish Bite
            // Rate", while the drawback lowers JumpForceDelta by 0.10.
            CardDefinition cPatienceOfAngler = new CardDefinition("patience_angler", "Patience of Angler", "Calm Mindful Rhythm", CardRarity.Common, "+22% Faster Fish Bite Rate", "-10% Jump Force", "Angler", false);
            cPatienceOfAngler.BiteRateDelta = 0.22f;
            cPatienceOfAngler.JumpForceDelta = -0.10f;
            allCards.Add(cPatienceOfAngler);

            // Sturdy Grip mirrors Swift Stride's trade in reverse: reel speed up by 0.22, walk
            // speed down by 0.10, with sprint speed untouched because only MoveSpeedDelta is set.
            CardDefinition cSturdyGrip = new CardDefinition("sturdy_grip", "Sturdy Grip", "Braided Grip Wrap", CardRarity.Common, "+22% Reel Speed", "-10% Walk Speed", "Angler", false);
            cSturdyGrip.ReelSpeedDelta = 0.22f;
            cSturdyGrip.MoveSpeedDelta = -0.10f;
            allCards.Add(cSturdyGrip);

            // GoldOnCatch is a whole cash amount rather than a fraction, so 3 is the "+$3" in the
            // text. HungerDrainDelta is positive for faster drain, which makes 0.12f the "drains
            // 12% faster" cost.
            CardDefinition cScavengersEye = new CardDefinition("scavengers_eye", "Scavenger's Eye", "Keen Maritime Eye", CardRarity.Common, "+$3 Instant Cash on every catch", "Hunger drains 12% faster", "Economy", false);
            cScavengersEye.GoldOnCatch = 3;
            cScavengersEye.HungerDrainDelta = 0.12f;
            allCards.Add(cScavengersEye);

            // Description strings hold several lines joined by "\n• ", with no bullet before the
            // first line. The final argument is true here, and every card passed true in this
            // method has category "Combat". Not every Combat card is passed true, though, as Twin
            // Titans and the other tagged Combat cards further down show.
            CardDefinition cNovice = new CardDefinition("novice_brawler", "Novice Brawler", "Street Boxing Fundamentals", CardRarity.Common, "+25% Melee Impact Force\n• +12% Melee Hit Radius", "-8% Reel Speed", "Combat", true);
            cNovice.MeleeForceDelta = 0.25f;
            // Hit radius is its own field, separate from MeleeRangeDelta and MeleeForceDelta, so
            // "+12% Melee Hit Radius" touches only this value.
            cNovice.MeleeHitRadiusDelta = 0.12f;
            cNovice.ReelSpeedDelta = -0.08f;
            allCards.Add(cNovice);

            // GunFireRateDelta carries the firearm fire-rate bonus; the drawback is on sprint
            // only, leaving walk speed at its unmodified value.
            CardDefinition cGunCadence = new CardDefinition("gunslingers_cadence", "Gunslinger's Cadence", "Steady Trigger Rhythm", CardRarity.Common, "+16% Firearm Fire Rate", "-8% Sprint Speed", "Combat", true);
            cGunCadence.GunFireRateDelta = 0.16f;
            cGunCadence.SprintSpeedDelta = -0.08f;
            allCards.Add(cGunCadence);

            // Slick Coating gives a single-field sprint bonus of 0.22 and pays with the same -0.10
            // jump penalty as Patience of Angler.
            CardDefinition cSlickCoating = new CardDefinition("slick_coating", "Slick Coating", "Waxed Deck Boots", CardRarity.Common, "+22% Sprint Speed", "-10% Jump Force", "Mobility", false);
            cSlickCoating.SprintSpeedDelta = 0.22f;
            cSlickCoating.JumpForceDelta = -0.10f;
            allCards.Add(cSlickCoating);

            // MaxHealthDelta is a flat health amount written as a plain integer. A negative
            // HungerDrainDelta such as -0.20f slows hunger, the opposite sign from the drain
            // penalties on Scavenger's Eye and others.
            CardDefinition cWarmBroth = new CardDefinition("warm_broth", "Warm Fisher's Broth", "Hearty Sea Stew", CardRarity.Common, "+15 Max Health\n• Hunger drains 20% slower", "-8% Walk Speed", "Survival", false);
            cWarmBroth.MaxHealthDelta = 15;
            cWarmBroth.HungerDrainDelta = -0.20f;
            cWarmBroth.MoveSpeedDelta = -0.08f;
            allCards.Add(cWarmBroth);

            // This card sets three fields: two benefits on separate lines of the text, plus one
            // drawback. FishWeightDelta 0.10f is the "+10% Fish Weight Value".
            CardDefinition cCopperSinker = new CardDefinition("copper_sinker", "Copper Sinker", "Weighted Deep-Drop Line", CardRarity.Common, "+20% Faster Fish Bite Rate\n• +10% Fish Weight Value", "-10% Jump Force", "Angler", false);
            cCopperSinker.BiteRateDelta = 0.20f;
            cCopperSinker.FishWeightDelta = 0.10f;
            cCopperSinker.JumpForceDelta = -0.10f;
            allCards.Add(cCopperSinker);

            // A negative MaxHealthDelta is how a flat health cost is written: -8 here for "-8 Max
            // Health".
            CardDefinition cLint = new CardDefinition("pocket_lint_charm", "Pocket Lint Charm", "Lucky Sea Trinket", CardRarity.Common, "+$4 Instant Cash on every catch", "-8 Max Health", "Economy", false);
            cLint.GoldOnCatch = 4;
            cLint.MaxHealthDelta = -8;
            allCards.Add(cLint);

            // DamageTakenDelta follows the sign of the text, so -0.12f means 12% less damage taken
            // and positive values elsewhere mean more. Spread and recoil further down use the
            // opposite convention.
            CardDefinition cThickFleece = new CardDefinition("thick_fleece", "Thick Wool Fleece", "Insulated Deck Sweater", CardRarity.Common, "-12% Damage Taken\n• +15 Max Health", "-8% Sprint Speed", "Survival", false);
            cThickFleece.DamageTakenDelta = -0.12f;
            cThickFleece.MaxHealthDelta = 15;
            cThickFleece.SprintSpeedDelta = -0.08f;
            allCards.Add(cThickFleece);

            // Tension Wire pairs the 0.20 reel bonus with the same 0.10 fish-weight bonus as
            // Copper Sinker, but pays in walk speed instead of jump force.
            CardDefinition cTensionWire = new CardDefinition("tension_wire", "Tension Wire", "Braided Steel Leader", CardRarity.Common, "+20% Reel Speed\n• +10% Fish Weight Value", "-8% Walk Speed", "Angler", false);
            cTensionWire.ReelSpeedDelta = 0.20f;
            cTensionWire.FishWeightDelta = 0.10f;
            cTensionWire.MoveSpeedDelta = -0.08f;
            allCards.Add(cTensionWire);

            // A single melee-force bonus of 0.28, the highest among the Common melee cards, with a
            // walk-speed cost.
            CardDefinition cPointBlankCommon = new CardDefinition("point_blank_jab", "Point-Blank Jab", "Close-Quarters Snap", CardRarity.Common, "+28% Melee Impact Force", "-8% Walk Speed", "Combat", true);
            cPointBlankCommon.MeleeForceDelta = 0.28f;
            cPointBlankCommon.MoveSpeedDelta = -0.08f;
            allCards.Add(cPointBlankCommon);

            // GunSpreadDelta and GunRecoilDelta store reductions as positive numbers: "-25% Bullet
            // Spread" becomes 0.25f and "-15% Weapon Recoil" becomes 0.15f. Every spread and
            // recoil value in this method follows this inversion; Hair Trigger's "+10% Weapon
            // Recoil" cost, for example, is -0.10f. Flipping the sign turns a bonus into a
            // penalty.
            CardDefinition cSteadyBreath = new CardDefinition("steady_breath", "Steady Breath", "Controlled Aim Posture", CardRarity.Common, "-25% Bullet Spread\n• -15% Weapon Recoil", "-8% Reel Speed", "Combat", true);
            cSteadyBreath.GunSpreadDelta = 0.25f;
            cSteadyBreath.GunRecoilDelta = 0.15f;
            cSteadyBreath.ReelSpeedDelta = -0.08f;
            allCards.Add(cSteadyBreath);

            // Quick Reflexes gives jump 0.25 and walk 0.10, with the reel penalty shared by
            // several Commons at -0.08.
            CardDefinition cQuickReflexes = new CardDefinition("quick_reflexes", "Quick Reflexes", "Nimble Sea Legs", CardRarity.Common, "+25% Jump Force\n• +10% Walk Speed", "-8% Reel Speed", "Mobility", false);
            cQuickReflexes.JumpForceDelta = 0.25f;
            cQuickReflexes.MoveSpeedDelta = 0.10f;
            cQuickReflexes.ReelSpeedDelta = -0.08f;
            allCards.Add(cQuickReflexes);

            // HealOnCatch is a flat HP amount, so 15 is the "+15 HP Heal", and it is paired with
            // the same 0.12 hunger cost as Scavenger's Eye.
            CardDefinition cFishermanLunch = new CardDefinition("fishermans_lunch", "Fisherman's Lunch", "Fresh Catch Snack", CardRarity.Common, "+15 HP Heal on every catch", "Hunger drains 12% faster", "Survival", false);
            cFishermanLunch.HealOnCatch = 15;
            cFishermanLunch.HungerDrainDelta = 0.12f;
            allCards.Add(cFishermanLunch);

            // Range, force and haste are separate melee fields, so each stat named in the text
            // needs its own assignment. The drawback is a negative MeleeHasteDelta (-0.08f).
            CardDefinition cRustyCleaver = new CardDefinition("rusty_cleaver", "Rusty Cleaver", "Heavy Dockside Blade", CardRarity.Common, "+22% Melee Attack Range\n• +15% Melee Force", "-8% Melee Haste", "Combat", true);
            cRustyCleaver.MeleeRangeDelta = 0.22f;
            cRustyCleaver.MeleeForceDelta = 0.15f;
            cRustyCleaver.MeleeHasteDelta = -0.08f;
            allCards.Add(cRustyCleaver);

            // Bait Hoarder gives bite rate 0.24, the largest single bite bonus among the Commons,
            // with a walk-speed cost.
            CardDefinition cBaitHoarder = new CardDefinition("bait_hoarder", "Bait Hoarder", "Packed Tackle Bucket", CardRarity.Common, "+24% Faster Fish Bite Rate", "-8% Walk Speed", "Angler", false);
            cBaitHoarder.BiteRateDelta = 0.24f;
            cBaitHoarder.MoveSpeedDelta = -0.08f;
            allCards.Add(cBaitHoarder);

            // Glinting Coin has the highest GoldOnCatch among the Commons at 5, paid for with a
            // 0.10 reel-speed cut.
            CardDefinition cGlintingCoin = new CardDefinition("glinting_coin", "Glinting Coin", "Polished Doubloon", CardRarity.Common, "+$5 Instant Cash on every catch", "-10% Reel Speed", "Economy", false);
            cGlintingCoin.GoldOnCatch = 5;
            cGlintingCoin.ReelSpeedDelta = -0.10f;
            allCards.Add(cGlintingCoin);

            // The TRANSCEIVE grant in the benefit text is not held by any field set in this
            // method. Apart from the -10 MaxHealthDelta, the card is defined only by its id,
            // strings, rarity and the "Mystic" category.
            CardDefinition cAlchemistSpark = new CardDefinition("alchemists_spark", "Alchemist's Spark", "Unstable Transmutation", CardRarity.Common, "TRANSCEIVE: Immediately grants a random UNCOMMON or RARE card upon selection!", "-10 Max Health", "Mystic", false);
            cAlchemistSpark.MaxHealthDelta = -10;
            allCards.Add(cAlchemistSpark);

            // The Uncommon block starts here and runs through Astral Shard. "Walk & Sprint" in the
            // drawback is two fields, so both MoveSpeedDelta and SprintSpeedDelta get -0.12f.
            CardDefinition cTitansSpool = new CardDefinition("titans_spool", "Titan's Spool", "Reinforced Bronze Winch", CardRarity.Uncommon, "+38% Reel Speed", "-12% Walk & Sprint Speed", "Angler", false);
            cTitansSpool.ReelSpeedDelta = 0.38f;
            cTitansSpool.MoveSpeedDelta = -0.12f;
            cTitansSpool.SprintSpeedDelta = -0.12f;
            allCards.Add(cTitansSpool);

            // BiteRateDelta 0.42f is the "+42%" bite bonus; the reel cost is the same -0.10 used
            // on most Uncommon Angler and Economy cards.
            CardDefinition cSirensLure = new CardDefinition("sirens_lure", "Siren's Lure", "Enchanted Coral Spinner", CardRarity.Uncommon, "+42% Faster Fish Bite Rate", "-10% Reel Speed", "Angler", false);
            cSirensLure.BiteRateDelta = 0.42f;
            cSirensLure.ReelSpeedDelta = -0.10f;
            allCards.Add(cSirensLure);

            // JumpForceDelta 0.45f, the largest jump bonus outside Rare and above, comes with a
            // sprint bonus and a reel cost.
            CardDefinition cSpringloadedSoles = new CardDefinition("springloaded_soles", "Springloaded Soles", "Coiled Deck Springs", CardRarity.Uncommon, "+45% Jump Force\n• +15% Sprint Speed", "-10% Reel Speed", "Mobility", false);
            cSpringloadedSoles.JumpForceDelta = 0.45f;
            cSpringloadedSoles.SprintSpeedDelta = 0.15f;
            cSpringloadedSoles.ReelSpeedDelta = -0.10f;
            allCards.Add(cSpringloadedSoles);

            // A card can combine flat and fractional effects. HealOnCatch 25 and MaxHealthDelta 20
            // are whole amounts, while HungerDrainDelta 0.20f is a 20% faster drain.
            CardDefinition cGluttonous = new CardDefinition("gluttonous_fisher", "Gluttonous Fisher", "Bottomless Appetite", CardRarity.Uncommon, "+25 HP Heal on every catch\n• +20 Max Health", "Hunger drains 20% faster", "Survival", false);
            cGluttonous.HealOnCatch = 25;
            cGluttonous.MaxHealthDelta = 20;
            cGluttonous.HungerDrainDelta = 0.20f;
            allCards.Add(cGluttonous);

            // King's Bounty is the Uncommon version of the cash-per-catch cards: GoldOnCatch 8
            // against Glinting Coin's 5, with the same -0.10 reel cost.
            CardDefinition cKingsBounty = new CardDefinition("kings_bounty", "King's Bounty", "Royal Charter Purse", CardRarity.Uncommon, "+$8 Instant Cash on every catch", "-10% Reel Speed", "Economy", false);
            cKingsBounty.GoldOnCatch = 8;
            cKingsBounty.ReelSpeedDelta = -0.10f;
            allCards.Add(cKingsBounty);

            // This Uncommon version of Novice Brawler raises melee force from 0.25 to 0.45 and hit
            // radius from 0.12 to 0.15, paying in walk speed instead of reel speed.
            CardDefinition cHeavyKnuckle = new CardDefinition("brawlers_heavy_knuckle", "Brawler's Heavy Knuckle", "Brass Deck Knuckles", CardRarity.Uncommon, "+45% Melee Impact Force\n• +15% Melee Hit Radius", "-10% Walk Speed", "Combat", true);
            cHeavyKnuckle.MeleeForceDelta = 0.45f;
            cHeavyKnuckle.MeleeHitRadiusDelta = 0.15f;
            cHeavyKnuckle.MoveSpeedDelta = -0.10f;
            allCards.Add(cHeavyKnuckle);

            // The drawback "+10% Weapon Recoil" is stored as -0.10f because of the inverted recoil
            // sign.
            CardDefinition cHairTrigger = new CardDefinition("hair_trigger", "Hair Trigger", "Polished Sear Assembly", CardRarity.Uncommon, "+28% Firearm Fire Rate", "+10% Weapon Recoil", "Combat", true);
            cHairTrigger.GunFireRateDelta = 0.28f;
            cHairTrigger.GunRecoilDelta = -0.10f;
            allCards.Add(cHairTrigger);

            // A flat 35 health and 10% less damage taken (DamageTakenDelta -0.10f), paid for with
            // sprint speed.
            CardDefinition cIronRibs = new CardDefinition("iron_ribs", "Iron Ribs", "Riveted Hull Plating", CardRarity.Uncommon, "+35 Max Health\n• -10% Damage Taken", "-10% Sprint Speed", "Survival", false);
            cIronRibs.MaxHealthDelta = 35;
            cIronRibs.DamageTakenDelta = -0.10f;
            cIronRibs.SprintSpeedDelta = -0.10f;
            allCards.Add(cIronRibs);

            // Here DamageTakenDelta is positive: 0.12f is the "+12% Damage Taken" cost of this
            // mobility card.
            CardDefinition cAdrenaline = new CardDefinition("adrenaline_rush", "Adrenaline Surge", "Combat Heartbeat", CardRarity.Uncommon, "+32% Sprint Speed\n• +15% Walk Speed", "+12% Damage Taken", "Mobility", false);
            cAdrenaline.SprintSpeedDelta = 0.32f;
            cAdrenaline.MoveSpeedDelta = 0.15f;
            cAdrenaline.DamageTakenDelta = 0.12f;
            allCards.Add(cAdrenaline);

            // The category is "Combat" and the flag is true, yet the card also sets BiteRateDelta.
            // Category and flag do not limit which stat fields a card may carry.
            CardDefinition cBarbedGaff = new CardDefinition("barbed_gaff", "Barbed Gaff", "Jagged Deck Hook", CardRarity.Uncommon, "+40% Melee Impact Force\n• +22% Fish Bite Rate", "-10 Max Health", "Combat", true);
            cBarbedGaff.MeleeForceDelta = 0.40f;
            cBarbedGaff.BiteRateDelta = 0.22f;
            cBarbedGaff.MaxHealthDelta = -10;
            allCards.Add(cBarbedGaff);

            // GunProjSpeedDelta holds bullet velocity. The spread drawback is -0.10f, so under the
            // inverted convention the spread grows by 10%.
            CardDefinition cHighPressureGun = new CardDefinition("high_pressure_chamber", "High-Pressure Chamber", "Overcharged Breech", CardRarity.Uncommon, "+45% Bullet Velocity\n• +20% Firearm Damage", "+10% Bullet Spread", "Combat", true);
            cHighPressureGun.GunProjSpeedDelta = 0.45f;
            cHighPressureGun.GunDamageDelta = 0.20f;
            cHighPressureGun.GunSpreadDelta = -0.10f;
            allCards.Add(cHighPressureGun);

            // Deep Sea Lantern gives bite rate 0.38 and fish weight 0.15, the same jump cost as
            // Copper Sinker but with larger bonuses.
            CardDefinition cDeepSeaLantern = new CardDefinition("deep_sea_lantern", "Deep Sea Lantern", "Bioluminescent Beacon", CardRarity.Uncommon, "+38% Faster Fish Bite Rate\n• +15% Fish Weight Value", "-10% Jump Force", "Angler", false);
            cDeepSeaLantern.BiteRateDelta = 0.38f;
            cDeepSeaLantern.FishWeightDelta = 0.15f;
            cDeepSeaLantern.JumpForceDelta = -0.10f;
            allCards.Add(cDeepSeaLantern);

            // Gilded Netting pairs GoldOnCatch 10 with a 0.15 fish-weight bonus, paid for with a
            // 0.12 reel cut.
            CardDefinition cGildedNetting = new CardDefinition("gilded_netting", "Gilded Netting", "Gold-Threaded Mesh", CardRarity.Uncommon, "+$10 Instant Cash on every catch\n• +15% Fish Weight Value", "-12% Reel Speed", "Economy", false);
            cGildedNetting.GoldOnCatch = 10;
            cGildedNetting.FishWeightDelta = 0.15f;
            cGildedNetting.ReelSpeedDelta = -0.12f;
            allCards.Add(cGildedNetting);

            // Second Wind gives HealOnCatch 30 alone, double Fisherman's Lunch, with no hunger
            // cost.
            CardDefinition cSecondWind = new CardDefinition("second_wind", "Second Wind", "Restorative Sea Breeze", CardRarity.Uncommon, "+30 HP Heal on every catch", "-10% Walk Speed", "Survival", false);
            cSecondWind.HealOnCatch = 30;
            cSecondWind.MoveSpeedDelta = -0.10f;
            allCards.Add(cSecondWind);

            // The "Melee Lunge Speed" line is carried by MeleeReturnSpeedDelta (0.25f); the range
            // bonus goes into MeleeRangeDelta.
            CardDefinition cTrenchRaider = new CardDefinition("trench_raider", "Trench Raider", "Abyssal Boarding Blade", CardRarity.Uncommon, "+35% Melee Attack Range\n• +25% Melee Lunge Speed", "-10% Reel Speed", "Combat", true);
            cTrenchRaider.MeleeRangeDelta = 0.35f;
            cTrenchRaider.MeleeReturnSpeedDelta = 0.25f;
            cTrenchRaider.ReelSpeedDelta = -0.10f;
            allCards.Add(cTrenchRaider);

            // Lead Spool has the largest Uncommon reel bonus at 0.48, with a 0.15 walk-speed cost.
            CardDefinition cLeadSpool = new CardDefinition("lead_spool", "Lead Spool", "Heavy Industrial Winch", CardRarity.Uncommon, "+48% Reel Speed", "-15% Walk Speed", "Angler", false);
            cLeadSpool.ReelSpeedDelta = 0.48f;
            cLeadSpool.MoveSpeedDelta = -0.15f;
            allCards.Add(cLeadSpool);

            // DrawSpeedDelta holds weapon draw speed. Recoil 0.20f is a 20% reduction under the
            // inverted sign.
            CardDefinition cDeftHands = new CardDefinition("deft_hands", "Deft Hands", "Sleight-of-Grip Drills", CardRarity.Uncommon, "+45% Weapon Draw Speed\n• -20% Weapon Recoil", "-8% Sprint Speed", "Combat", true);
            cDeftHands.DrawSpeedDelta = 0.45f;
            cDeftHands.GunRecoilDelta = 0.20f;
            cDeftHands.SprintSpeedDelta = -0.08f;
            allCards.Add(cDeftHands);

            // Vigor Tonic gives a flat 40 health and 15 HP per catch, with hunger draining 18%
            // faster.
            CardDefinition cVigorTonic = new CardDefinition("vigor_tonic", "Vigor Tonic", "Emerald Sea Elixir", CardRarity.Uncommon, "+40 Max Health\n• +15 HP Heal on catch", "Hunger drains 18% faster", "Survival", false);
            cVigorTonic.MaxHealthDelta = 40;
            cVigorTonic.HealOnCatch = 15;
            cVigorTonic.HungerDrainDelta = 0.18f;
            allCards.Add(cVigorTonic);

            // Although the category is "Economy" and the flag is false, the card still sets
            // GunDamageDelta alongside its cash per catch.
            CardDefinition cBountyBadge = new CardDefinition("bounty_hunters_badge", "Bounty Hunter's Badge", "Maritime Marshal Star", CardRarity.Uncommon, "+$8 Instant Cash on catch\n• +18% Firearm Damage", "-10% Reel Speed", "Economy", false);
            cBountyBadge.GoldOnCatch = 8;
            cBountyBadge.GunDamageDelta = 0.18f;
            cBountyBadge.ReelSpeedDelta = -0.10f;
            allCards.Add(cBountyBadge);

            // Like Alchemist's Spark, the ASCEND grant appears only in the text and id. The only
            // stat set is a -15 health cost.
            CardDefinition cAstralShard = new CardDefinition("astral_shard", "Astral Shard", "Celestial Sea Prism", CardRarity.Uncommon, "ASCEND: Immediately grants a random RARE or EPIC card upon selection!", "-15 Max Health", "Mystic", false);
            cAstralShard.MaxHealthDelta = -15;
            allCards.Add(cAstralShard);

            // The Rare block starts here. "Melee Range & Hit Radius" sets two fields to the same
            // 0.30f, and 25 is added to flat health.
            CardDefinition rMeleeWarrior = new CardDefinition("melee_warrior", "Melee Warrior", "Deckhand Champion", CardRarity.Rare, "+65% Melee Impact Force\n• +30% Melee Range & Hit Radius\n• +25 Max Health", "", "Combat", true);
            rMeleeWarrior.MeleeForceDelta = 0.65f;
            rMeleeWarrior.MeleeRangeDelta = 0.30f;
            rMeleeWarrior.MeleeHitRadiusDelta = 0.30f;
            rMeleeWarrior.MaxHealthDelta = 25;
            allCards.Add(rMeleeWarrior);

            // WeaponSprintDelta is a different field from SprintSpeedDelta: "+20% Weapon Sprint
            // Speed" sets only the former, and player sprint is unchanged.
            CardDefinition rGunslingersQuickdraw = new CardDefinition("gunslinger_quickdraw", "Gunslinger's Quickdraw", "Fastest Draw at Sea", CardRarity.Rare, "+35% Firearm Fire Rate\n• +35% Bullet Velocity\n• +20% Weapon Sprint Speed", "", "Combat", true);
            rGunslingersQuickdraw.GunFireRateDelta = 0.35f;
            rGunslingersQuickdraw.GunProjSpeedDelta = 0.35f;
            rGunslingersQuickdraw.WeaponSprintDelta = 0.20f;
            allCards.Add(rGunslingersQuickdraw);

            // Four benefits, four fields: force 0.45, haste 0.25, flat health 35 and damage taken
            // -0.15.
            CardDefinition rTitaniumDeflector = new CardDefinition("titanium_deflector", "Titanium Deflector", "Alloy Bulwark Shield", CardRarity.Rare, "+45% Melee Impact Force\n• +25% Melee Haste\n• +35 Max Health & -15% Damage Taken", "", "Combat", true);
            rTitaniumDeflector.MeleeForceDelta = 0.45f;
            rTitaniumDeflector.MeleeHasteDelta = 0.25f;
            rTitaniumDeflector.MaxHealthDelta = 35;
            rTitaniumDeflector.DamageTakenDelta = -0.15f;
            allCards.Add(rTitaniumDeflector);

            // Ironscale Ward is a pure defence card: flat health 55 and DamageTakenDelta -0.22f.
            CardDefinition rIronscaleWard = new CardDefinition("ironscale_ward", "Ironscale Ward", "Tempered Leviathan Scales", CardRarity.Rare, "+55 Max Health\n• -22% Damage Taken from all hazards", "", "Survival", false);
            rIronscaleWard.MaxHealthDelta = 55;
            rIronscaleWard.DamageTakenDelta = -0.22f;
            allCards.Add(rIronscaleWard);

            // The hit-radius bonus of 0.45 is the largest below Epic; haste and sprint complete
            // the card.
            CardDefinition rBladeDancer = new CardDefinition("blade_dancer", "Blade Dancer", "Whirling Sea Duelist", CardRarity.Rare, "+45% Melee Hit Radius\n• +35% Melee Haste\n• +22% Sprint Speed", "", "Combat", true);
            rBladeDancer.MeleeHitRadiusDelta = 0.45f;
            rBladeDancer.MeleeHasteDelta = 0.35f;
            rBladeDancer.SprintSpeedDelta = 0.22f;
            allCards.Add(rBladeDancer);

            // "+55% Firearm & Melee Damage" is written into two fields, GunDamageDelta and
            // MeleeForceDelta, both 0.55f.
            CardDefinition rBloodpactHarpoon = new CardDefinition("bloodpact_harpoon", "Bloodpact Harpoon", "Crimson Leviathan Spear", CardRarity.Rare, "+55% Firearm & Melee Damage\n• +25 HP Heal on catch\n• +25% Fish Bite Rate", "-12 Max Health", "Combat", true);
            rBloodpactHarpoon.GunDamageDelta = 0.55f;
            rBloodpactHarpoon.MeleeForceDelta = 0.55f;
            rBloodpactHarpoon.HealOnCatch = 25;
            rBloodpactHarpoon.BiteRateDelta = 0.25f;
            rBloodpactHarpoon.MaxHealthDelta = -12;
            allCards.Add(rBloodpactHarpoon);

            // Vampiric Hook: heal 40 per catch and bite rate 0.35, with a flat -15 health cost.
            CardDefinition rVampiricHook = new CardDefinition("vampiric_hook", "Vampiric Hook", "Sanguine Barbed Rig", CardRarity.Rare, "+40 HP Heal on every catch\n• +35% Faster Fish Bite Rate", "-15 Max Health", "Angler", false);
            rVampiricHook.HealOnCatch = 40;
            rVampiricHook.BiteRateDelta = 0.35f;
            rVampiricHook.MaxHealthDelta = -15;
            allCards.Add(rVampiricHook);

            // Berserker's Drag pairs a reel bonus of 0.55 with sprint 0.25, and pays with 0.15
            // more damage taken.
            CardDefinition rBerserkersDrag = new CardDefinition("berserkers_drag", "Berserker's Drag", "Overclocked Tension Reel", CardRarity.Rare, "+55% Reel Speed\n• +25% Sprint Speed", "+15% Damage Taken", "Angler", false);
            rBerserkersDrag.ReelSpeedDelta = 0.55f;
            rBerserkersDrag.SprintSpeedDelta = 0.25f;
            rBerserkersDrag.DamageTakenDelta = 0.15f;
            allCards.Add(rBerserkersDrag);

            // The "+12% Bullet Spread" drawback is -0.12f under the inverted spread sign.
            CardDefinition rHighCaliberHollowpoints = new CardDefinition("high_caliber_hollowpoints", "High-Caliber Hollowpoints", "Heavy Stopper Rounds", CardRarity.Rare, "+60% Firearm Shot Damage\n• +30% Bullet Velocity", "+12% Bullet Spread", "Combat", true);
            rHighCaliberHollowpoints.GunDamageDelta = 0.60f;
            rHighCaliberHollowpoints.GunProjSpeedDelta = 0.30f;
            rHighCaliberHollowpoints.GunSpreadDelta = -0.12f;
            allCards.Add(rHighCaliberHollowpoints);

            // Rampart Bastion: damage taken -0.28 and flat health 50.
            CardDefinition rRampartBastion = new CardDefinition("rampart_shield", "Rampart Bastion", "Fortress Breakwater Plate", CardRarity.Rare, "-28% Damage Taken\n• +50 Max Health", "", "Survival", false);
            rRampartBastion.DamageTakenDelta = -0.28f;
            rRampartBastion.MaxHealthDelta = 50;
            allCards.Add(rRampartBastion);

            // "Haste & Recovery" maps to two fields, MeleeHasteDelta and MeleeReturnSpeedDelta,
            // each 0.50f.
            CardDefinition rMantisReflexes = new CardDefinition("mantis_reflexes", "Mantis Reflexes", "Razor-Quick Counter", CardRarity.Rare, "+50% Melee Haste & Recovery\n• +35% Jump Force", "", "Combat", true);
            rMantisReflexes.MeleeHasteDelta = 0.50f;
            rMantisReflexes.MeleeReturnSpeedDelta = 0.50f;
            rMantisReflexes.JumpForceDelta = 0.35f;
            allCards.Add(rMantisReflexes);

            // Spread 0.50f here is the "-50% Bullet Spread" benefit, a reduction despite the
            // positive number.
            CardDefinition rTrophyHuntersScope = new CardDefinition("trophy_hunters_scope", "Trophy Hunter's Scope", "Precision Brass Optics", CardRarity.Rare, "+55% Bullet Velocity\n• -50% Bullet Spread\n• +30% Firearm Damage", "", "Combat", true);
            rTrophyHuntersScope.GunProjSpeedDelta = 0.55f;
            rTrophyHuntersScope.GunSpreadDelta = 0.50f;
            rTrophyHuntersScope.GunDamageDelta = 0.30f;
            allCards.Add(rTrophyHuntersScope);

            // Abyssal Magnet gives bite rate 0.55 and reel speed 0.40, with no stat cost set.
            CardDefinition rAbyssalMagnet = new CardDefinition("abyssal_magnet", "Abyssal Magnet", "Deep-Current Attractor", CardRarity.Rare, "+55% Faster Fish Bite Rate\n• +40% Reel Speed", "", "Angler", false);
            rAbyssalMagnet.BiteRateDelta = 0.55f;
            rAbyssalMagnet.ReelSpeedDelta = 0.40f;
            allCards.Add(rAbyssalMagnet);

            // Golden Touch sets GoldOnCatch 15 and FishWeightDelta 0.35f with no stat cost.
            CardDefinition rGoldenTouch = new CardDefinition("golden_touch", "Golden Touch", "Midas Tackle Blessing", CardRarity.Rare, "+$15 Instant Cash on every catch\n• +35% Fish Trophy Weight", "", "Economy", false);
            rGoldenTouch.GoldOnCatch = 15;
            rGoldenTouch.FishWeightDelta = 0.35f;
            allCards.Add(rGoldenTouch);

            // Zephyr Strider applies 0.38 to both walk and sprint speed and 0.45 to jump force.
            CardDefinition rZephyrStrider = new CardDefinition("zephyr_strider", "Zephyr Strider", "Gale-Force Deck Boots", CardRarity.Rare, "+38% Walk & Sprint Speed\n• +45% Jump Force", "", "Mobility", false);
            rZephyrStrider.MoveSpeedDelta = 0.38f;
            rZephyrStrider.SprintSpeedDelta = 0.38f;
            rZephyrStrider.JumpForceDelta = 0.45f;
            allCards.Add(rZephyrStrider);

            // Gladiator's Resolve: melee force 0.75 and heal 25 per catch, with damage taken up by
            // 0.15.
            CardDefinition rGladiatorsResolve = new CardDefinition("gladiators_resolve", "Gladiator's Resolve", "Arena Deck Champion", CardRarity.Rare, "+75% Melee Impact Force\n• +25 HP Heal on catch", "+15% Damage Taken", "Combat", true);
            rGladiatorsResolve.MeleeForceDelta = 0.75f;
            rGladiatorsResolve.HealOnCatch = 25;
            rGladiatorsResolve.DamageTakenDelta = 0.15f;
            allCards.Add(rGladiatorsResolve);

            // Only the curse is held in fields: -35 flat health, 0.25f more damage taken and 0.40f
            // faster hunger. The draft-odds boost, where 1% rising to 5% is the "+400%", and the
            // two rerolls live only in the text. "Cursed" is the category of no other card in this
            // method.
            CardDefinition rFaustian = new CardDefinition("faustian_bargain", "Faustian Bargain", "Pact of the Deep", CardRarity.Rare, "LEGENDARY BOOST: +400% Legendary draft odds (1% -> 5%)!\n• +2 Instant Rerolls", "CURSE: -35 Max Health, +25% Damage Taken, +40% Hunger Drain", "Cursed", false);
            rFaustian.MaxHealthDelta = -35;
            rFaustian.DamageTakenDelta = 0.25f;
            rFaustian.HungerDrainDelta = 0.40f;
            allCards.Add(rFaustian);

            // No stat field is set on this card, so the 30 instant damage and the guaranteed EPIC
            // or LEGENDARY grant exist here only in its strings.
            CardDefinition rMystic = new CardDefinition("pandoras_mystery_box", "Pandora's Mystery Box", "Forbidden Sea Reliquary", CardRarity.Rare, "GRAND ASCEND: Immediately grants a guaranteed random EPIC or LEGENDARY card!", "Suffers 30 instant damage upon opening", "Mystic", false);
            allCards.Add(rMystic);

            // The Epic block starts here. Deltas can exceed 1.0: GunDamageDelta 1.05f is the
            // "+105%", and spread 0.65f is a 65% reduction.
            CardDefinition eDeadeyeMarksman = new CardDefinition("deadeye_sniper", "Deadeye Marksman", "Pinpoint Long-Range Mastery", CardRarity.Epic, "+105% Firearm Shot Damage\n• +80% Bullet Velocity\n• -65% Bullet Spread", "", "Combat", true);
            eDeadeyeMarksman.GunDamageDelta = 1.05f;
            eDeadeyeMarksman.GunProjSpeedDelta = 0.80f;
            eDeadeyeMarksman.GunSpreadDelta = 0.65f;
            allCards.Add(eDeadeyeMarksman);

            // Viking Berserker: melee force 0.95, walk and sprint 0.35 each, and 30 HP per catch.
            CardDefinition eVikingBerserker = new CardDefinition("viking_berserker", "Viking Berserker", "Fury of the Northern Sea", CardRarity.Epic, "+95% Melee Impact Force\n• +35% Walk & Sprint Speed\n• +30 HP Heal on catch", "", "Combat", true);
            eVikingBerserker.MeleeForceDelta = 0.95f;
            eVikingBerserker.MoveSpeedDelta = 0.35f;
            eVikingBerserker.SprintSpeedDelta = 0.35f;
            eVikingBerserker.HealOnCatch = 30;
            allCards.Add(eVikingBerserker);

            // Berserker Brawler's melee force of 1.10 is the highest force value among the Epic
            // cards, while lunge speed again goes into MeleeReturnSpeedDelta at 0.50f.
            CardDefinition eBerserkerBrawler = new CardDefinition("berserker_brawler", "Berserker Brawler", "Unstoppable Deck Juggernaut", CardRarity.Epic, "+110% Melee Impact Force\n• +50% Melee Lunge Speed\n• +45 Max Health", "", "Combat", true);
            eBerserkerBrawler.MeleeForceDelta = 1.10f;
            eBerserkerBrawler.MeleeReturnSpeedDelta = 0.50f;
            eBerserkerBrawler.MaxHealthDelta = 45;
            allCards.Add(eBerserkerBrawler);

            // The "+12% Weapon Recoil" drawback is -0.12f, and WeaponSprintDelta 0.25f is separate
            // from player sprint.
            CardDefinition eBulletstormCyclone = new CardDefinition("bulletstorm_overclock", "Bulletstorm Cyclone", "Full-Auto Overdrive", CardRarity.Epic, "+70% Firearm Fire Rate\n• +25% Weapon Sprint Speed\n• +35% Bullet Velocity", "+12% Weapon Recoil", "Combat", true);
            eBulletstormCyclone.GunFireRateDelta = 0.70f;
            eBulletstormCyclone.WeaponSprintDelta = 0.25f;
            eBulletstormCyclone.GunProjSpeedDelta = 0.35f;
            eBulletstormCyclone.GunRecoilDelta = -0.12f;
            allCards.Add(eBulletstormCyclone);

            // Juggernaut Carapace: damage taken -0.35 and flat health 75.
            CardDefinition eJuggernautCarapace = new CardDefinition("juggernaut_carapace", "Juggernaut Carapace", "Titan Crab Exoshell", CardRarity.Epic, "-35% Damage Taken\n• +75 Max Health", "", "Survival", false);
            eJuggernautCarapace.DamageTakenDelta = -0.35f;
            eJuggernautCarapace.MaxHealthDelta = 75;
            allCards.Add(eJuggernautCarapace);

            // Ghost Angler gives the largest walk and sprint bonus at 0.48, plus jump 0.65 and
            // damage taken -0.22.
            CardDefinition eGhostAngler = new CardDefinition("ghost_angler", "Ghost Angler", "Spectral Tide Walker", CardRarity.Epic, "+48% Walk & Sprint Speed\n• +65% Jump Force\n• -22% Damage Taken", "", "Mobility", false);
            eGhostAngler.MoveSpeedDelta = 0.48f;
            eGhostAngler.SprintSpeedDelta = 0.48f;
            eGhostAngler.JumpForceDelta = 0.65f;
            eGhostAngler.DamageTakenDelta = -0.22f;
            allCards.Add(eGhostAngler);

            // Caffeine Overdrive sets five fields, with hunger draining 35% faster as the only
            // cost.
            CardDefinition eCaffeineOverdrive = new CardDefinition("caffeine_overdrive", "Caffeine Overdrive", "Triple-Shot Sea Espresso", CardRarity.Epic, "+45% Walk & Sprint Speed\n• +50% Reel Speed\n• +40% Fish Bite Rate", "Hunger drains 35% faster", "Mobility", false);
            eCaffeineOverdrive.MoveSpeedDelta = 0.45f;
            eCaffeineOverdrive.SprintSpeedDelta = 0.45f;
            eCaffeineOverdrive.ReelSpeedDelta = 0.50f;
            eCaffeineOverdrive.BiteRateDelta = 0.40f;
            eCaffeineOverdrive.HungerDrainDelta = 0.35f;
            allCards.Add(eCaffeineOverdrive);

            // GoldOnCatch 45 and fish weight 0.85, with a 0.15 reel cost.
            CardDefinition eColossalLeviathan = new CardDefinition("colossal_lure", "Colossal Leviathan", "Apex Trophy Rig", CardRarity.Epic, "+85% Fish Trophy Weight & Value\n• +$45 Instant Cash on every catch", "-15% Reel Speed", "Angler", false);
            eColossalLeviathan.FishWeightDelta = 0.85f;
            eColossalLeviathan.GoldOnCatch = 45;
            eColossalLeviathan.ReelSpeedDelta = -0.15f;
            allCards.Add(eColossalLeviathan);

            // The incendiary rounds and ignition in the text are not held by any field, and this
            // card sets no SpecialAbilityTag. Its only stats are damage 0.95, fire rate 0.35 and a
            // spread increase stored as -0.15f.
            CardDefinition eDragonsBreath = new CardDefinition("dragons_breath_shotgun", "Dragon's Breath", "Incendiary Powder Load", CardRarity.Epic, "SHOOTS BLAZING INCENDIARY FIRE ROUNDS!\n• Ignites enemies for burning fire damage\n• +95% Firearm Damage & +35% Fire Rate", "+15% Bullet Spread", "Combat", true);
            eDragonsBreath.GunDamageDelta = 0.95f;
            eDragonsBreath.GunFireRateDelta = 0.35f;
            eDragonsBreath.GunSpreadDelta = -0.15f;
            allCards.Add(eDragonsBreath);

            // Thunderstrike Core has the same melee force and flat health pattern as Berserker
            // Brawler, but uses hit radius 0.45 in place of lunge speed.
            CardDefinition eThunderstrikeCore = new CardDefinition("thunderstrike_hammer", "Thunderstrike Core", "Storm-Forged Warhead", CardRarity.Epic, "+90% Melee Impact Force\n• +45% Melee Hit Radius\n• +45 Max Health", "", "Combat", true);
            eThunderstrikeCore.MeleeForceDelta = 0.90f;
            eThunderstrikeCore.MeleeHitRadiusDelta = 0.45f;
            eThunderstrikeCore.MaxHealthDelta = 45;
            allCards.Add(eThunderstrikeCore);

            // Poseidon's Surge gives reel 0.80, bite 0.80 and heal 35 per catch.
            CardDefinition ePoseidonsSurge = new CardDefinition("poseidons_surge", "Poseidon's Surge", "Tidal Sovereign Blessing", CardRarity.Epic, "+80% Reel Speed\n• +80% Faster Fish Bite Rate\n• +35 HP Heal on every catch", "", "Angler", false);
            ePoseidonsSurge.ReelSpeedDelta = 0.80f;
            ePoseidonsSurge.BiteRateDelta = 0.80f;
            ePoseidonsSurge.HealOnCatch = 35;
            allCards.Add(ePoseidonsSurge);

            // Diamondback Exoskeleton gives a flat 90 health and damage taken -0.35.
            CardDefinition eDiamondbackExoskeleton = new CardDefinition("diamondback_exoskeleton", "Diamondback Exoskeleton", "Crystalline Sea Armor", CardRarity.Epic, "+90 Max Health\n• -35% Damage Taken from all sources", "", "Survival", false);
            eDiamondbackExoskeleton.MaxHealthDelta = 90;
            eDiamondbackExoskeleton.DamageTakenDelta = -0.35f;
            allCards.Add(eDiamondbackExoskeleton);

            // The Legendary block starts here. Keeping items on death and the one-time revive
            // appear only in the text. The fields cover just the +60 health and -0.20 damage
            // taken.
            CardDefinition lAegisOfTheSoulbound = new CardDefinition("aegis_soulbound", "Aegis of the Soulbound", "Immortal Angler's Vow", CardRarity.Legendary, "KEEP ALL INVENTORY ITEMS, WEAPONS & RODS ON DEATH!\n• Instant 50% HP Revive (1x per run)\n• +60 Max Health & -20% Damage Taken", "", "Survival", false);
            lAegisOfTheSoulbound.MaxHealthDelta = 60;
            lAegisOfTheSoulbound.DamageTakenDelta = -0.20f;
            allCards.Add(lAegisOfTheSoulbound);

            // This card sets seven fields. Recoil and spread both use 0.60f for the "-60%"
            // reductions, and WeaponSprintDelta 0.35f is weapon sprint, not player sprint.
            CardDefinition lJohnWickPistolExpert = new CardDefinition("john_wick_pistol", "John Wick: Pistol Expert", "Baba Yaga of the Sea", CardRarity.Legendary, "+140% Firearm Damage & +55% Fire Rate\n• -60% Recoil & -60% Bullet Spread\n• +80% Bullet Velocity & +35% Weapon Sprint\n• +$35 Cash on every catch", "", "Combat", true);
            lJohnWickPistolExpert.GunDamageDelta = 1.40f;
            lJohnWickPistolExpert.GunFireRateDelta = 0.55f;
            lJohnWickPistolExpert.GunRecoilDelta = 0.60f;
            lJohnWickPistolExpert.GunSpreadDelta = 0.60f;
            lJohnWickPistolExpert.GunProjSpeedDelta = 0.80f;
            lJohnWickPistolExpert.WeaponSprintDelta = 0.35f;
            lJohnWickPistolExpert.GoldOnCatch = 35;
            allCards.Add(lJohnWickPistolExpert);

            // BiteRateDelta 1.30f is the "+130%", and cash and heal per catch are both flat 60.
            CardDefinition lAbyssalSovereign = new CardDefinition("abyssal_sovereign", "Abyssal Sovereign", "Crown of the Deep", CardRarity.Legendary, "+120% Reel Speed\n• +130% Instant Fish Bite Rate\n• +60 HP Heal & +$60 Cash on every catch", "", "Angler", false);
            lAbyssalSovereign.ReelSpeedDelta = 1.20f;
            lAbyssalSovereign.BiteRateDelta = 1.30f;
            lAbyssalSovereign.HealOnCatch = 60;
            lAbyssalSovereign.GoldOnCatch = 60;
            allCards.Add(lAbyssalSovereign);

            // Trophy Tycoon has the largest GoldOnCatch in the pool at 120, plus a 1.10
            // fish-weight bonus.
            CardDefinition lTrophyTycoon = new CardDefinition("trophy_tycoon", "Trophy Tycoon", "Gilded Fleet Mogul", CardRarity.Legendary, "+$120 Instant Cash on EVERY catch\n• +110% Fish Trophy Weight & Value", "", "Economy", false);
            lTrophyTycoon.GoldOnCatch = 120;
            lTrophyTycoon.FishWeightDelta = 1.10f;
            allCards.Add(lTrophyTycoon);

            // Avatar of War: gun damage and melee force at 1.65 each, flat health 110, damage
            // taken -0.45, and walk and sprint 0.30.
            CardDefinition lAvatarOfWar = new CardDefinition("avatar_of_war", "Avatar of War", "Apex Sea Conqueror", CardRarity.Legendary, "+165% Firearm Damage & +165% Melee Force\n• +110 Max Health & -45% Damage Taken\n• +30% Walk & Sprint Speed", "", "Combat", true);
            lAvatarOfWar.GunDamageDelta = 1.65f;
            lAvatarOfWar.MeleeForceDelta = 1.65f;
            lAvatarOfWar.MaxHealthDelta = 110;
            lAvatarOfWar.DamageTakenDelta = -0.45f;
            lAvatarOfWar.MoveSpeedDelta = 0.30f;
            lAvatarOfWar.SprintSpeedDelta = 0.30f;
            allCards.Add(lAvatarOfWar);

            // From here on the list mixes rarities, starting with this Uncommon after the
            // Legendary block. Rarity comes only from the CardRarity argument; the local variable
            // names play no part in it.
            CardDefinition uQuickdrawHolster = new CardDefinition("quickdraw_holster", "Quick-Draw Holster", "Oiled Leather Rig", CardRarity.Uncommon, "+55% Weapon & Item Draw Speed\n• +15% Firearm Fire Rate", "-10% Walk Speed", "Combat", true);
            uQuickdrawHolster.DrawSpeedDelta = 0.55f;
            uQuickdrawHolster.GunFireRateDelta = 0.15f;
            uQuickdrawHolster.MoveSpeedDelta = -0.10f;
            allCards.Add(uQuickdrawHolster);

            // DrawSpeedDelta 1.00f is the "+100%", and recoil 0.25f is a 25% reduction.
            CardDefinition rSleightOfHand = new CardDefinition("sleight_of_hand", "Sleight of Hand", "Lightning Deck Swap", CardRarity.Rare, "+100% Weapon & Item Draw Speed\n• +30% Firearm Fire Rate\n• -25% Recoil", "", "Combat", true);
            rSleightOfHand.DrawSpeedDelta = 1.00f;
            rSleightOfHand.GunFireRateDelta = 0.30f;
            rSleightOfHand.GunRecoilDelta = 0.25f;
            allCards.Add(rSleightOfHand);

            // Whirlwind Edge: one benefit field, melee haste 0.40, with a walk-speed cost.
            CardDefinition uWhirlwindEdge = new CardDefinition("whirlwind_edge", "Whirlwind Edge", "Razor-Fast Steel", CardRarity.Uncommon, "+40% Melee Haste (Swing & Recovery)", "-10% Walk Speed", "Combat", true);
            uWhirlwindEdge.MeleeHasteDelta = 0.40f;
            uWhirlwindEdge.MoveSpeedDelta = -0.10f;
            allCards.Add(uWhirlwindEdge);

            // Tempest Bladework: melee haste 0.90, the text's "Double Swing Speed", plus force
            // 0.65 and range 0.30.
            CardDefinition eTempestBlade = new CardDefinition("tempest_bladework", "Tempest Bladework", "Storm-Cut Mastery", CardRarity.Epic, "+90% Melee Haste (Double Swing Speed)\n• +65% Melee Impact Force\n• +30% Melee Range", "", "Combat", true);
            eTempestBlade.MeleeHasteDelta = 0.90f;
            eTempestBlade.MeleeForceDelta = 0.65f;
            eTempestBlade.MeleeRangeDelta = 0.30f;
            allCards.Add(eTempestBlade);

            // MaxHealthPctDelta scales max health by a fraction rather than a flat amount, so
            // -0.30f is the "-30% Max Health", whereas MaxHealthDelta holds whole points. Firing
            // the whole clip at once is carried by no field set here.
            CardDefinition lGlassCannon = new CardDefinition("glass_cannon", "Glass Cannon", "Crystalline Overcharge", CardRarity.Legendary, "FIRES ENTIRE CLIP IN ONE DEVASTATING SHOT!\n• +100% Bullet Velocity\n• +50% Firearm Damage", "-30% Max Health FOREVER", "Combat", true);
            lGlassCannon.GunProjSpeedDelta = 1.00f;
            lGlassCannon.GunDamageDelta = 0.50f;
            lGlassCannon.MaxHealthPctDelta = -0.30f;
            allCards.Add(lGlassCannon);

            // The katana transformation is only text; the four melee fields carry range 1.20,
            // radius 0.50, haste 0.90 and force 1.50.
            CardDefinition lMuramasaKatana = new CardDefinition("muramasa_katana", "Muramasa Katana", "Cursed Crimson Blade", CardRarity.Legendary, "TRANSFORMS YOUR KNIFE INTO A KATANA!\n• +120% Melee Range & +50% Hit Radius\n• +90% Melee Haste & +150% Melee Force", "", "Combat", true);
            lMuramasaKatana.MeleeRangeDelta = 1.20f;
            lMuramasaKatana.MeleeHitRadiusDelta = 0.50f;
            lMuramasaKatana.MeleeHasteDelta = 0.90f;
            lMuramasaKatana.MeleeForceDelta = 1.50f;
            allCards.Add(lMuramasaKatana);

            // This card sets no stat fields. Its effect is described only by the strings and the
            // SpecialAbilityTag "Double Bosses", and the tag is a free-form string. The category
            // is Combat but the flag is false; every Combat card passed false in this method sets
            // a SpecialAbilityTag.
            CardDefinition lTwinTitans = new CardDefinition("twin_titans", "Twin Titans", "Double Boss Chaos (Lobby-Wide)", CardRarity.Epic, "BOSSES SPAWN IN PAIRS (2x BOSSES)!\n• Awards +1 Gun Token PER Boss Kill (2x Tokens!)\n• Singular Lobby Unlock (Retired Once Picked)", "Twice the Bosses — Twice the Danger!", "Combat", false);
            lTwinTitans.SpecialAbilityTag = "Double Bosses";
            allCards.Add(lTwinTitans);

            // Only the damage bonuses and the reload cost, stored as a negative ReloadSpeedDelta,
            // are numeric. The freeze and chill chances exist only in the text and the "Frostbite"
            // tag.
            CardDefinition cCryoRounds = new CardDefinition("cryo_rounds", "Cryo-Tipped Rounds", "Sub-Zero Munitions", CardRarity.Uncommon, "33% Chance to FREEZE Enemy in Ice (5s)!\n• 50% Chance to Slow & Chill After Freeze\n• +15% Gun & Melee Damage", "-10% Reload Speed", "Combat", true);
            cCryoRounds.GunDamageDelta = 0.15f;
            cCryoRounds.MeleeForceDelta = 0.15f;
            cCryoRounds.ReloadSpeedDelta = -0.10f;
            cCryoRounds.SpecialAbilityTag = "Frostbite";
            allCards.Add(cCryoRounds);

            // The target-count chances in the text sum to 100% (52 + 30 + 12 + 5 + 1). The numeric
            // fields set are just projectile speed 0.15 and a flat -10 health.
            CardDefinition rChainArc = new CardDefinition("chain_arc", "Tesla Arc Coil", "High-Voltage Conduit", CardRarity.Epic, "Arcs Chain Lightning (52% 2, 30% 3, 12% 4, 5% 5, 1% 6 Targets!)\n• Wraps Enemies in 4s Electric Shock\n• +15% Bullet Velocity", "-10 Max Health", "Combat", false);
            rChainArc.GunProjSpeedDelta = 0.15f;
            rChainArc.MaxHealthDelta = -10;
            rChainArc.SpecialAbilityTag = "Chain Lightning";
            allCards.Add(rChainArc);

            // Sanguine Fang: melee force 0.10 and flat health -15; the blood orb behaviour is
            // named by the "Combat Lifesteal" tag.
            CardDefinition uVampiricFang = new CardDefinition("vampiric_fang", "Sanguine Fang", "Crimson Leech", CardRarity.Rare, "10% Chance per Hit to Spawn a Homing Blood Orb\n• Blood Orb Heals +10 HP on Return\n• +10% Melee Force", "-15 Max Health", "Combat", false);
            uVampiricFang.MeleeForceDelta = 0.10f;
            uVampiricFang.MaxHealthDelta = -15;
            uVampiricFang.SpecialAbilityTag = "Combat Lifesteal";
            allCards.Add(uVampiricFang);

            // The 35% double-catch chance appears only in the text and tag; the fields give bite
            // rate 0.15 and a walk cost of 0.08.
            CardDefinition rTwinCast = new CardDefinition("twin_cast", "Double Hook Rig", "Twin-Line Rigging", CardRarity.Rare, "35% Chance for Double Fish Catch (+Bonus Progress!)\n• +15% Fish Bite Rate", "-8% Walk Speed", "Angler", false);
            rTwinCast.BiteRateDelta = 0.15f;
            rTwinCast.MoveSpeedDelta = -0.08f;
            rTwinCast.SpecialAbilityTag = "Double Catch";
            allCards.Add(rTwinCast);

            // The double jump has no numeric field; besides the tag, the card sets jump 0.18, walk
            // 0.12 and hunger drain 0.10.
            CardDefinition rAirStepper = new CardDefinition("air_stepper", "Skyhopper Fins", "Aero-Thrust Flippers", CardRarity.Rare, "Unlocks Mid-Air DOUBLE JUMP (Press Space)!\n• +18% Jump Force & +12% Move Speed", "+10% Hunger Drain", "Mobility", false);
            rAirStepper.JumpForceDelta = 0.18f;
            rAirStepper.MoveSpeedDelta = 0.12f;
            rAirStepper.HungerDrainDelta = 0.10f;
            rAirStepper.SpecialAbilityTag = "Double Jump";
            allCards.Add(rAirStepper);

            // "Defense" is a separate category string from "Survival". The 60% reflection is only
            // in the text, while the stats set are damage taken -0.10, flat health 15 and sprint
            // -0.08.
            CardDefinition uThornShell = new CardDefinition("thorn_shell", "Urchin Spine Coat", "Barbed Carapace", CardRarity.Uncommon, "Reflects 60% Damage Taken to Attackers\n• -10% Damage Taken & +15 Max Health", "-8% Sprint Speed", "Defense", false);
            uThornShell.DamageTakenDelta = -0.10f;
            uThornShell.MaxHealthDelta = 15;
            uThornShell.SprintSpeedDelta = -0.08f;
            uThornShell.SpecialAbilityTag = "Thorns";
            allCards.Add(uThornShell);

            // Reload speed 0.25, and recoil -0.08f for the "+8% Weapon Recoil" cost. The
            // double-shot and ammo-saving chances are only in the text and tag.
            CardDefinition ePhantomMag = new CardDefinition("phantom_mag", "Phantom Magazine", "Spectral Ammunition", CardRarity.Epic, "25% Chance for FREE Bonus Double-Shot (All Guns!)\n• 35% Chance to Save Custom Gun Ammo\n• +25% Reload Speed", "+8% Weapon Recoil", "Combat", true);
            ePhantomMag.ReloadSpeedDelta = 0.25f;
            ePhantomMag.GunRecoilDelta = -0.08f;
            ePhantomMag.SpecialAbilityTag = "Ammo Recycler";
            allCards.Add(ePhantomMag);

            // Despite its Common rarity, this card carries a SpecialAbilityTag and sets reload
            // 0.40, draw speed 0.15 and jump -0.08.
            CardDefinition cSleightReload = new CardDefinition("sleight_reload", "Speedloader Rig", "Competition Pouch", CardRarity.Common, "+40% Reload Speed (All Guns!)\n• +15% Weapon Draw Speed", "-8% Jump Force", "Combat", true);
            cSleightReload.ReloadSpeedDelta = 0.40f;
            cSleightReload.DrawSpeedDelta = 0.15f;
            cSleightReload.JumpForceDelta = -0.08f;
            cSleightReload.SpecialAbilityTag = "Fast Reload";
            allCards.Add(cSleightReload);

            // The bonus against bosses appears only in the text and tag; the fields give gun and
            // melee damage 0.20 each, and 0.12 more damage taken.
            CardDefinition eGiantSlayer = new CardDefinition("giant_slayer", "Leviathan Bane", "Titan Harpoon Tip", CardRarity.Epic, "+55% Bonus Damage vs Bosses & Twin Titans\n• +20% Gun & Melee Damage", "+12% Damage Taken", "Combat", false);
            eGiantSlayer.GunDamageDelta = 0.20f;
            eGiantSlayer.MeleeForceDelta = 0.20f;
            eGiantSlayer.DamageTakenDelta = 0.12f;
            eGiantSlayer.SpecialAbilityTag = "Boss Slayer";
            allCards.Add(eGiantSlayer);

            // The health cost is written as MaxHealthPctDelta -0.10f, a fraction, matching "-10%
            // Max Health". The frenzy at 40% HP and the heal back to 41% appear only in the text
            // and tag.
            CardDefinition eBerserkHeart = new CardDefinition("berserk_heart", "Bloodlust Pulse", "Crimson Frenzy (<40% HP)", CardRarity.Epic, "Below 40% HP: BLOODY FRENZY!\n• 2x Move Speed, Full-Auto Guns & Rapid Melee\n• After 15s: Heals Back to 41% HP!", "-10% Max Health", "Combat", false);
            eBerserkHeart.MeleeForceDelta = 0.15f;
            eBerserkHeart.MaxHealthPctDelta = -0.10f;
            eBerserkHeart.SpecialAbilityTag = "Low-HP Berserk";
            allCards.Add(eBerserkHeart);

            // The +2 HP per second regeneration has no numeric field; the card sets flat health 15
            // and a walk cost of 0.20.
            CardDefinition uSeaRegen = new CardDefinition("sea_breeze_regen", "Tidal Regeneration", "Soothing Salt Mist", CardRarity.Uncommon, "Passively Regenerate +2 HP Every Second\n• +15 Max Health", "-20% Move Speed", "Defense", false);
            uSeaRegen.MaxHealthDelta = 15;
            uSeaRegen.MoveSpeedDelta = -0.20f;
            uSeaRegen.SpecialAbilityTag = "HP Regen";
            allCards.Add(uSeaRegen);

            // The cash per enemy kill is not stored in GoldOnCatch, which this card leaves unset.
            // That payout is named only in the text and tag, and the fields give fish weight 0.15
            // and reel -0.10.
            CardDefinition rMidasHarpoon = new CardDefinition("midas_harpoon", "Midas Killstreak", "Gilded Trophy Hunter", CardRarity.Rare, "+$85 Instant Cash on Every Enemy Kill\n• +15% Fish Trophy Weight", "-10% Reel Speed", "Economy", false);
            rMidasHarpoon.FishWeightDelta = 0.15f;
            rMidasHarpoon.ReelSpeedDelta = -0.10f;
            rMidasHarpoon.SpecialAbilityTag = "Gold on Kill";
            allCards.Add(rMidasHarpoon);

            CardDefinition lDetonatorCrits = new CardDefinition("detonator_crits", "Volatile Powder", "Pyroclastic Rounds", CardRarity.Legendary, "Every 5th Gunshot Triggers a 90 DMG Explosion!\n• +45% Gun Damage & +25% Reload Speed", "+15% Weapon Recoil", "Combat", true);
            lDetonatorCrits.GunDamageDelta = 0.45f;
            lDetonatorCrits.ReloadSpeedDelta = 0.25f;
            lDetonatorCrits.GunRecoilDelta = -0.15f;
            lDetonatorCrits.SpecialAbilityTag = "Explosive 5th Shot";
            allCards.Add(lDetonatorCrits);

            // Spread 0.25f is a 25% reduction under the inverted sign. The long-range damage bonus
            // appears only in the text and tag.
            CardDefinition uEagleEye = new CardDefinition("eagle_eye", "Horizon Scope", "Long-Range Optics", CardRarity.Uncommon, "Up to +45% Long-Range Shot Damage (18m+)\n• -25% Bullet Spread", "-10% Walk Speed", "Combat", true);
            uEagleEye.GunSpreadDelta = 0.25f;
            uEagleEye.MoveSpeedDelta = -0.10f;
            uEagleEye.SpecialAbilityTag = "Longshot";
            allCards.Add(uEagleEye);

            // GoldOnCatch 3 covers the flat "+$3 Cash on Catch"; the 25% chance of $12 appears
            // only in the text and tag.
            CardDefinition cTreasureMagnet = new CardDefinition("treasure_magnet", "Sunken Doubloon", "Salvage Magnet", CardRarity.Common, "25% Chance for +$12 Sunken Treasure on Catch\n• +$3 Cash on Catch", "+12% Hunger Drain", "Economy", false);
            cTreasureMagnet.GoldOnCatch = 3;
            cTreasureMagnet.HungerDrainDelta = 0.12f;
            cTreasureMagnet.SpecialAbilityTag = "Lucky Salvage";
            allCards.Add(cTreasureMagnet);

            CardDefinition eTidalPull = new CardDefinition("tidal_pull", "Abyssal Vortex", "Riptide Singularity", CardRarity.Epic, "Melee Hits Pull Nearby Enemies Inward (7m)\n• +35% Melee Hit Radius & +25% Melee Range", "-10% Sprint Speed", "Combat", false);
            eTidalPull.MeleeHitRadiusDelta = 0.35f;
            eTidalPull.MeleeRangeDelta = 0.25f;
            eTidalPull.SprintSpeedDelta = -0.10f;
            eTidalPull.SpecialAbilityTag = "Gravity Vortex";
            allCards.Add(eTidalPull);

            // ScubaOxygenDelta is set by no other card in this method. The drawback is a negative
            // GunDamageDelta on an Angler card.
            CardDefinition cIronLungs = new CardDefinition("iron_lungs", "Abyssal Gills", "Deep-Dive Rebreather", CardRarity.Common, "+25% Max Scuba Diving Oxygen\n• +15% Walk Speed & +15% Reel Speed", "-10% Gun Damage", "Angler", false);
            cIronLungs.ScubaOxygenDelta = 0.25f;
            cIronLungs.MoveSpeedDelta = 0.15f;
            cIronLungs.ReelSpeedDelta = 0.15f;
            cIronLungs.GunDamageDelta = -0.10f;
            cIronLungs.SpecialAbilityTag = "Aqua Boost";
            allCards.Add(cIronLungs);

            // Reel 0.35 and bite 0.30, with hunger 0.15 faster; the "Auto-Tension" tag has no
            // counterpart in the text.
            CardDefinition uOverclockedSpool = new CardDefinition("overclocked_spool", "Turbo Winch", "High-Torque Gearset", CardRarity.Uncommon, "+35% Reel Speed\n• +30% Faster Fish Bite Rate", "+15% Hunger Drain", "Angler", false);
            uOverclockedSpool.ReelSpeedDelta = 0.35f;
            uOverclockedSpool.BiteRateDelta = 0.30f;
            uOverclockedSpool.HungerDrainDelta = 0.15f;
            uOverclockedSpool.SpecialAbilityTag = "Auto-Tension";
            allCards.Add(uOverclockedSpool);

            // The "+1 Instant Reroll" has no field. The other benefits are six speed and haste
            // fields, and the drawback is flat health -20.
            CardDefinition lChronosAnchor = new CardDefinition("chronos_anchor", "Chronos Anchor", "Temporal Reliquary", CardRarity.Legendary, "+30% Move & Sprint Speed\n• +35% Fire Rate & Melee Haste\n• +50% Reload Speed & +1 Instant Reroll", "-20 Max Health", "Mystic", false);
            lChronosAnchor.MoveSpeedDelta = 0.30f;
            lChronosAnchor.SprintSpeedDelta = 0.30f;
            lChronosAnchor.GunFireRateDelta = 0.35f;
            lChronosAnchor.MeleeHasteDelta = 0.35f;
            lChronosAnchor.ReloadSpeedDelta = 0.50f;
            lChronosAnchor.MaxHealthDelta = -20;
            lChronosAnchor.SpecialAbilityTag = "Time Dilation";
            allCards.Add(lChronosAnchor);

            // Unlike most earlier cards, this benefit string begins with "• " on its first line,
            // and there is no stat field at all, only the tag.
            CardDefinition lPraiseTheGods = new CardDefinition("praise_the_gods", "Praise the Gods", "Solar Trail Blessing", CardRarity.Legendary, "• Leave a blazing trail of solar flames at your feet while running (lasts 1s)\n• Deals 1 burn damage & ignites any enemy caught in the fire", "", "Mystic", false);
            lPraiseTheGods.SpecialAbilityTag = "Solar Trail";
            allCards.Add(lPraiseTheGods);

            // SellValueDelta 0.05f is the "+5%" per sale. IsStackable is set to true on this card
            // alone in this method; it is also the only "Utility" card.
            CardDefinition uGildedScales = new CardDefinition("gilded_scales", "Gilded Scales", "Merchant's Cut (Stackable)", CardRarity.Uncommon, "• +5% Money earned every time you sell\n• Stackable: can be drafted multiple times", "", "Utility", false);
            uGildedScales.SellValueDelta = 0.05f;
            uGildedScales.IsStackable = true;
            uGildedScales.SpecialAbilityTag = "Sell Value";
            allCards.Add(uGildedScales);

            // Steel Your Heart sets no stat fields; the per-kill growth and the loss of stacks on
            // death appear only in the text and the "Kill Scaling" tag.
            CardDefinition rSteelYourHeart = new CardDefinition("steel_your_heart", "Steel Your Heart", "Heartsteel • ARAM Mayhem", CardRarity.Rare, "• +2 Max Health & +1% Player Size every kill\n• Size growth is visible to the entire lobby!", "• Lose 50% of your Steel Your Heart stacks on death", "Defense", false);
            rSteelYourHeart.SpecialAbilityTag = "Kill Scaling";
            allCards.Add(rSteelYourHeart);

            // Spartan Protocol's flat health 20 is its only stat; the armory unlock is named
            // through the tag.
            CardDefinition eSpartanProtocol = new CardDefinition("spartan_protocol", "Spartan Protocol", "UNSC MJOLNIR Synergy", CardRarity.Epic, "• +20 Max Health\n• Instantly unlocks Valkyrie Fang in Armory!", "", "Combat", false);
            eSpartanProtocol.MaxHealthDelta = 20;
            eSpartanProtocol.SpecialAbilityTag = "Valkyrie Fang";
            allCards.Add(eSpartanProtocol);

            // Velocity Sparks sets no stat fields, so its ring count, speed bonus and damage
            // behaviour live only in the text and the "Ring Shield" tag.
            CardDefinition lPowerRings = new CardDefinition("power_rings", "Velocity Sparks", "Golden Ring Velocity Reserve", CardRarity.Legendary, "• Gain 10 Velocity Sparks (+1.5% Move & Swim Speed per ring, up to +45%)\n• Taking damage prevents HP loss & scatters your rings for 5s!\n• Re-collect scattered rings before they vanish", "", "Mobility", false);
            lPowerRings.SpecialAbilityTag = "Ring Shield";
            allCards.Add(lPowerRings);

            // RequiresMana is set only on the three mana cards, and all three share the tag "Mana
            // Regen", so SpecialAbilityTag is not unique per card. MaxManaDelta is a flat amount
            // written with a float literal (20.0f).
            CardDefinition uManaWellspring = new CardDefinition("mana_wellspring", "Arcane Wellspring", "Slow-Brewing Leyline", CardRarity.Common, "• +45% Mana Regeneration Rate\n• +20 Max Mana", "• -8% Walk Speed", "Mystic", false);
            uManaWellspring.ManaRegenDelta = 0.45f;
            uManaWellspring.MaxManaDelta = 20.0f;
            uManaWellspring.MoveSpeedDelta = -0.08f;
            uManaWellspring.RequiresMana = true;
            uManaWellspring.SpecialAbilityTag = "Mana Regen";
            allCards.Add(uManaWellspring);

            // Tidal Mana Conduit is the Rare step of the mana set: regen 0.85 and mana 35, paid
            // with a flat 10 health.
            CardDefinition rManaTideConduit = new CardDefinition("mana_tide_conduit", "Tidal Mana Conduit", "Abyssal Spell Channel", CardRarity.Rare, "• +85% Mana Regeneration Rate\n• +35 Max Mana", "• -10 Max Health", "Mystic", false);
            rManaTideConduit.ManaRegenDelta = 0.85f;
            rManaTideConduit.MaxManaDelta = 35.0f;
            rManaTideConduit.MaxHealthDelta = -10;
            rManaTideConduit.RequiresMana = true;
            rManaTideConduit.SpecialAbilityTag = "Mana Regen";
            allCards.Add(rManaTideConduit);

            // Astral Overdrive is the Epic step: regen 1.40 and mana 50, plus 0.15 to both gun and
            // melee damage, with 0.12 more damage taken as the cost.
            CardDefinition eAstralOverdrive = new CardDefinition("astral_overdrive", "Astral Overdrive", "Starforged Mana Surge", CardRarity.Epic, "• +140% Mana Regeneration Rate\n• +50 Max Mana\n• +15% Gun & Melee Damage", "• +12% Damage Taken", "Mystic", false);
            eAstralOverdrive.ManaRegenDelta = 1.40f;
            eAstralOverdrive.MaxManaDelta = 50.0f;
            eAstralOverdrive.GunDamageDelta = 0.15f;
            eAstralOverdrive.MeleeForceDelta = 0.15f;
            eAstralOverdrive.DamageTakenDelta = 0.12f;
            eAstralOverdrive.RequiresMana = true;
            eAstralOverdrive.SpecialAbilityTag = "Mana Regen";
            // This is the last card added, so it sits at the end of allCards.
            allCards.Add(eAstralOverdrive);
        }
    }
}
