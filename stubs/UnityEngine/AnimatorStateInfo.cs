// Stand-in for the Unity engine's AnimatorStateInfo: where a layer of an animator is (its state and how far through it).
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; set; }

        public float normalizedTime { get; set; }
    }
}
