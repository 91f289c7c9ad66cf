// Stand-in for the Unity engine's AnimationClip: a named animation of a given length in seconds; nothing is animated.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }
    }
}
