// SKELETON
namespace UnityEngine
{
    public class AudioSource : Behaviour { }
    public class AudioClip : Object { }
}
