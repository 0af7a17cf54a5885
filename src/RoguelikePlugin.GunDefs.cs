using UnityEngine;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin
    {
        /// <summary>
        /// One entry of the CustomGuns catalogue. Fields an entry leaves out keep their defaults.
        /// </summary>
        public class CustomGunDef
        {
            public string Id;
            public string Name;
            public string Description;
            public float Damage;
            public float FireRate;
            public int Pellets;
            public float Spread;
            public Color MuzzleColor;
            public Color ProjectileColor;
            public int LootWeight;
            public int SfxType;
            public bool IsMelee;
            public int BaseCost;
            public int DamageBase;
            public float DamageGrowthFactor;
            public float CooldownBase;
            public string AsigyPartStringOverride;
            // Stat profile that replaces a held weapon's captured baselines. Entries leave these
            // out, so they start at the vanilla baselines (40 speed, 10 recoil, semi-auto).
            public float ProjSpeed = 40f;
            public int Recoil = 10;
            public bool FullAuto;

            public float FireDelay => FireRate;
            public int ShotDamage => Mathf.RoundToInt(Damage);
            public Color AccentColor => MuzzleColor;
            public string Subtitle => Description;
            public string StatsText => $"DMG {Damage:0}  |  DELAY {FireRate:0.00}s  |  PELLETS {Mathf.Max(1, Pellets)}  |  SPREAD {Spread:0.000}";
        }
    }
}
