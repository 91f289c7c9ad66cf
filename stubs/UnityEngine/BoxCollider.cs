// Stand-in for the Unity engine's BoxCollider: a box around its transform (centre and size in local space) that Physics.Raycast can hit.
using System.Collections.Generic;

namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        internal static readonly List<BoxCollider> All = new List<BoxCollider>();

        public BoxCollider()
        {
            All.Add(this);
        }

        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);
    }
}
