using BepInEx;
using UnityEngine;

namespace HowToFishRoguelike
{
    public partial class RoguelikePlugin : BaseUnityPlugin
    {
        public static partial class ProceduralGunAudio
        {
            /// <summary>
            /// The handgun reloads with the pistol reload the Desert Eagle uses.
            /// </summary>
            public static AudioClip GetHandgunReloadClip()
            {
                if (handgunReloadClip == null) handgunReloadClip = GetDeagleReloadClip();
                return handgunReloadClip;
            }
        }
    }
}
