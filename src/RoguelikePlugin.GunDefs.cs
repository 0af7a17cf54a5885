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
        }
    }
}
