using BepInEx;
using UnityEngine;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        // Short forms used by the kill/death log and buffs menus. The slide-in menu panels use a
        // 4 px outline, the pills the usual 2 px, and an inset box without a colour the default
        // navy fill.
        private void DrawCartoonWoodPanel(Rect r)
        {
            DrawCartoonWoodPanel(r, 4f);
        }

        private void DrawCartoonInsetBox(Rect r)
        {
            DrawCartoonInsetBox(r, null);
        }

        private void DrawCartoonPill(Rect r, Color fillCol)
        {
            DrawCartoonPill(r, fillCol, 2f);
        }
    }
}
