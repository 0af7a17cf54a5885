// Stand-in for Unity's animation components (Animator, Animation, AnimationState): they keep their settings and play nothing.
namespace UnityEngine
{
    public class Animator : Behaviour { }
    public class Animation : Behaviour { }
    public class AnimationState { }
}
