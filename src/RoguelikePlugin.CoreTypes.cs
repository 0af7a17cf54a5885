/*
 * Holds plain data and helper types nested in the plugin: a death record, reflection helpers that
 * read and write fields by name, a card definition with stat deltas and rarity-based label and
 * colour, and part of a procedural art generator. The reflection helpers return a fallback or do
 * nothing instead of throwing when a target, field or conversion is bad. Card art textures are
 * generated on first request and kept in a cache keyed by card Id. The card back texture is
 * painted once pixel by pixel and then shared by every caller.
 */
using BepInEx;
using FishNet.Object;
using FishNet.Connection;
using FishNet.Managing;
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        public class DeathRecord
        {
            public int    Number;
            public string Cause;
            public string Detail;
            public string Timestamp;
        }

        /// <summary>
        /// Apart from GetFieldValue, every accessor returns its default or does nothing when the
        /// target or field is null, and swallows reflection and conversion exceptions. A caller
        /// therefore cannot tell a missing field from one that holds the default.
        /// </summary>
        public static class Refl
        {
            public static FieldInfo GetField(Type t, string name)
            {
                // With these flags Type.GetField finds public and non-public instance fields, but
                // not private fields declared on base classes. A null type yields null.
                return t?.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            }
            public static FieldInfo GetStaticField(Type t, string name)
            {
                return t?.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            }
            public static float GetFloat(object target, FieldInfo f, float defVal)
            {
                if (target == null || f == null) return defVal;
                // Convert.ToSingle accepts any IConvertible value, so an int field holding 3
                // returns 3f. A null value converts to 0. A value that cannot be converted throws
                // and falls back to defVal.
                try { return Convert.ToSingle(f.GetValue(target)); } catch { return defVal; }
            }
            public static void SetFloat(object target, FieldInfo f, float val)
            {
                if (target == null || f == null) return;
                // A boxed float stored into a field of another type, such as int, throws
                // ArgumentException. That exception is swallowed and the field keeps its old
                // value.
                try { f.SetValue(target, val); } catch { }
            }
            public static int GetInt(object target, FieldInfo f, int defVal)
            {
                if (target == null || f == null) return defVal;
                // A float field is rounded to the nearest integer, with ties going to even: 2.5f
                // gives 2 and 3.5f gives 4.
                try { return Convert.ToInt32(f.GetValue(target)); } catch { return defVal; }
            }
            public static void SetInt(object target, FieldInfo f, int val)
            {
                if (target == null || f == null) return;
                try { f.SetValue(target, val); } catch { }
            }
            public static void SetBool(object target, string fieldName, bool val)
            {
                if (target == null) return;
                try
                {
                    // The field is looked up on the runtime type on every call; no FieldInfo is
                    // cached.
                    var f = target.GetType().GetField(fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    f?.SetValue(target, val);
                }
                catch { }
            }
            public static object GetFieldValue(object target, string fieldName)
            {
                if (target == null) return null;
                // Unlike the other helpers, exceptions from GetValue are not caught here. A null
                // result means either that no such field exists or that the field holds null.
                var f = target.GetType().GetField(fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                return f?.GetValue(target);
            }
        }

        /// <summary>
        /// The constructor fills only identity, text, archetype and the weapon flag. Every delta,
        /// mana flag, stack flag and ability tag stays zero, false or null unless assigned after
        /// construction.
        /// </summary>
        public class CardDefinition
        {
            public string Id;
            public string Title;
            public string Subtitle;
            public CardRarity Rarity;
            public string Archetype;
            public bool   RequiresWeapon;

            public string PositiveText;
            public string NegativeText;

            public float ReelSpeedDelta;
            public float MoveSpeedDelta;
            public float SprintSpeedDelta;
            public float JumpForceDelta;
            public float BiteRateDelta;
            public int   MaxHealthDelta;
            public float DamageTakenDelta;
            public float HungerDrainDelta;
            public int   HealOnCatch;
            public int   GoldOnCatch;
            public float FishWeightDelta;

            public float MeleeForceDelta;
            public float MeleeRangeDelta;
            public float MeleeHitRadiusDelta;
            public float MeleeReturnSpeedDelta;

            public float GunDamageDelta;
            public float GunFireRateDelta;
            public float GunProjSpeedDelta;
            public float GunRecoilDelta;
            public float GunSpreadDelta;

            public float WeaponSprintDelta;
            public float DrawSpeedDelta;
            public float MeleeHasteDelta;
            public float MaxHealthPctDelta;
            public float ReloadSpeedDelta;
            public float ScubaOxygenDelta;
            public float SellValueDelta;

            public float ManaRegenDelta;
            public float MaxManaDelta;
            public bool  RequiresMana;

            public bool  IsStackable;
            public string SpecialAbilityTag;

            public CardDefinition(string id, string title, string subtitle, CardRarity rarity, string posText, string negText, string archetype, bool requiresWeapon)
            {
                Id = id;
                Title = title;
                Subtitle = subtitle;
                Rarity = rarity;
                PositiveText = posText;
                NegativeText = negText;
                Archetype = archetype;
                RequiresWeapon = requiresWeapon;
            }

            public string RarityLabel
            {
                get
                {
                    // An unknown enum value is labelled COMMON here, but RarityColor gives it
                    // white instead of the Common grey.
                    switch (Rarity)
                    {
                        case CardRarity.Common: return "COMMON";
                        case CardRarity.Uncommon: return "UNCOMMON";
                        case CardRarity.Rare: return "RARE";
                        case CardRarity.Epic: return "EPIC";
                        case CardRarity.Legendary: return "LEGENDARY";
                        default: return "COMMON";
                    }
                }
            }

            public Color RarityColor
            {
                get
                {
                    switch (Rarity)
                    {
                        case CardRarity.Common: return new Color(0.72f, 0.76f, 0.82f, 1f);
                        case CardRarity.Uncommon: return new Color(0.24f, 0.84f, 0.42f, 1f);
                        case CardRarity.Rare: return new Color(0.18f, 0.68f, 0.98f, 1f);
                        case CardRarity.Epic: return new Color(0.78f, 0.38f, 0.98f, 1f);
                        case CardRarity.Legendary: return new Color(1.0f, 0.78f, 0.16f, 1f);
                        default: return Color.white;
                    }
                }
            }

            public bool HasDebuff
            {
                get
                {
                    // Null, empty, "None" and "Pure Buff" all mean no debuff. The comparison is
                    // case-sensitive, so "none" counts as a debuff.
                    return !string.IsNullOrEmpty(NegativeText) && NegativeText != "None" && NegativeText != "Pure Buff";
                }
            }
        }

        public static partial class CardArtGenerator
        {
            private const int W = 256;
            private const int H = 144;

            /// <summary>
            /// Built lazily by GetCardBackTex and then shared by all callers.
            /// </summary>
            private static Texture2D cardBackTex;

            public static Texture2D GetCardArt(CardDefinition card)
            {
                if (card == null) return null;
                // Unity's bool conversion is false for a destroyed texture. A cached entry that
                // was destroyed is therefore regenerated and overwritten instead of being
                // returned.
                if (cache.ContainsKey(card.Id) && cache[card.Id]) return cache[card.Id];
                Texture2D tex = GenerateArtForCard(card);
                cache[card.Id] = tex;
                return tex;
            }

            public static Texture2D GetCardBackTex()
            {
                // Uses the same Unity truthiness, so a destroyed back texture is repainted.
                if (cardBackTex) return cardBackTex;
                // 240 by 336 pixels gives a 5:7 card shape.
                int cw = 240;
                int ch = 336;
                Color[] cpx = new Color[cw * ch];
                Color outerDark = new Color(0.03f, 0.05f, 0.11f, 1f);
                Color innerGlow = new Color(0.08f, 0.14f, 0.27f, 1f);
                Color trimGold = new Color(0.96f, 0.78f, 0.28f, 1f);
                for (int y = 0; y < ch; y++)
                {
                    // SetPixels fills rows starting at the bottom, so v runs from 0 at the bottom
                    // edge to 1 at the top.
                    float v = (float)y / (float)(ch - 1);
                    for (int x = 0; x < cw; x++)
                    {
                        float u = (float)x / (float)(cw - 1);
                        float dist = Vector2.Distance(new Vector2(u, v), new Vector2(0.5f, 0.5f));
                        // dist is measured from the centre in normalised units. Scaled by 1.35 it
                        // reaches full outerDark at about 0.74, so the corners (dist about 0.707,
                        // scaled to about 0.95) stay just short of full darkness.
                        Color c = Color.Lerp(innerGlow, outerDark, Mathf.Clamp01(dist * 1.35f));
                        int hashX = x / 28;
                        int hashY = y / 28;
                        // Each 28-pixel cell is split along its anti-diagonal, and the two
                        // triangles get different hash offsets.
                        bool isNeg = ((x % 28) + (y % 28)) < 28;
                        // For non-negative x and y the hash lies in 0..10, so noise ranges from
                        // -0.09 to +0.09. For example, cell (0,0) gives 17 % 11 = 6 and noise
                        // 0.018 in its lower triangle, and 53 % 11 = 9 and noise 0.072 in its
                        // upper triangle.
                        int hash = (hashX * 73 + hashY * 139 + (isNeg ? 17 : 53)) % 11;
                        float noise = (hash - 5) * 0.018f;
                        // Noise is weighted 0.5, 0.8 and 1.2 across red, green and blue, so it
                        // shows mostly as blue variation.
                        c = new Color(Mathf.Clamp01(c.r + noise * 0.5f), Mathf.Clamp01(c.g + noise * 0.8f), Mathf.Clamp01(c.b + noise * 1.2f), 1f);
                        if (v > 0.72f)
                        {
                            // The weight peaks at (1 - 0.72) * 0.55 = 0.154 on the top row, giving
                            // at most about a 15% tint.
                            c = Color.Lerp(c, new Color(0.14f, 0.42f, 0.72f, 1f), (v - 0.72f) * 0.55f);
                        }
                        cpx[y * cw + x] = c;
                    }
                }
                // The drawing helpers below take pixel coordinates, so the centre is given in
                // pixels rather than in u and v.
                float cx = cw * 0.5f;
                float cy = ch * 0.5f;
                // Drawing order matters: glow first, then the borders and stars over it. The
                // rounded mask runs last, after every drawing step, so it applies to the finished
                // image.
                DrawGlowCircle(cpx, cw, ch, cx, cy, 92f, new Color(0.20f, 0.68f, 0.95f, 0.24f));
                // The outer border is inset 6 px on each side, hence a width of cw - 12. The inner
                // border is inset 13 px, hence cw - 26.
                DrawRoundedRectBorder(cpx, cw, ch, 6f, 6f, cw - 12f, ch - 12f, 12f, 2.4f, trimGold);
                DrawRoundedRectBorder(cpx, cw, ch, 13f, 13f, cw - 26f, ch - 26f, 8f, 1.2f, new Color(0.22f, 0.78f, 0.98f, 0.45f));
                // The four stars sit 24 px in from each corner.
                DrawStar(cpx, cw, ch, 24f, 24f, 7f, 3f, 4, trimGold);
                DrawStar(cpx, cw, ch, cw - 24f, 24f, 7f, 3f, 4, trimGold);
                DrawStar(cpx, cw, ch, 24f, ch - 24f, 7f, 3f, 4, trimGold);
                DrawStar(cpx, cw, ch, cw - 24f, ch - 24f, 7f, 3f, 4, trimGold);
                ApplyRoundedMask(cpx, cw, ch, 16f);
                // RGBA32 without mipmaps. Clamp wrapping stops bilinear filtering from sampling
                // the opposite edge along the border.
                cardBackTex = new Texture2D(cw, ch, TextureFormat.RGBA32, false);
                cardBackTex.filterMode = FilterMode.Bilinear;
                cardBackTex.wrapMode = TextureWrapMode.Clamp;
                cardBackTex.SetPixels(cpx);
                // Apply uploads the pixels to the GPU; without it the SetPixels changes would not
                // be rendered.
                cardBackTex.Apply();
                return cardBackTex;
            }
        }
    }
}
