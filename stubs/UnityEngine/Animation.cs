// Stand-in for Unity's animation components (Animator, Animation, AnimationState): they keep their settings and play nothing.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
    }

    public class Animator : Behaviour
    {
        public float speed { get; set; } = 1f;
    }

    public class Animation : Behaviour, IEnumerable
    {
        private List<AnimationState> states = new List<AnimationState>();

        /// <summary>
        /// Nothing here fills this list, so enumerating yields no states; Unity yields one per
        /// clip.
        /// </summary>
        public IEnumerator GetEnumerator() => states.ToArray().GetEnumerator();

        internal override void OnCloned()
        {
            states = states.ConvertAll(s => new AnimationState { clip = s.clip, name = s.name, speed = s.speed });
        }
    }

    public class AnimationState
    {
        public AnimationClip clip { get; internal set; }
        public string name { get; set; }
        public float speed { get; set; } = 1f;
    }
}
