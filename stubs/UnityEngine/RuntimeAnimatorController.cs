// Stand-in for the Unity engine's RuntimeAnimatorController: an animator's state machine asset, here just the clips it holds.
namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }
}
