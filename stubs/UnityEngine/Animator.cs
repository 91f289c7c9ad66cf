// Stand-in for the Unity engine's Animator: keeps its avatar; no animation is played.
namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public Avatar avatar { get; set; }
    }
}
