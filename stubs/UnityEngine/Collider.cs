// Stand-in for the Unity engine's Collider: the base of shapes that Physics rays can hit.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }
}
