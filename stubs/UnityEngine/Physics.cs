// Stand-in for the Unity engine's Physics: rays against the box colliders of active objects (boxes turn with their
// transform; scale is not applied); there is no other physics (no bodies, forces or mesh colliders).
using System;

namespace UnityEngine
{
    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            Vector3 dir = direction.normalized;
            float nearest = maxDistance;
            bool found = false;
            BoxCollider.All.RemoveAll(c => !c);
            foreach (BoxCollider box in BoxCollider.All)
            {
                if (!box.enabled || !box.gameObject.activeInHierarchy)
                {
                    continue;
                }
                Quaternion toLocal = Quaternion.Inverse(box.transform.rotation);
                Vector3 localOrigin = toLocal * (origin - box.transform.position) - box.center;
                Vector3 localDir = toLocal * dir;
                if (HitBox(localOrigin, localDir, box.size * 0.5f, out float distance) && distance <= nearest)
                {
                    nearest = distance;
                    found = true;
                    hitInfo = new RaycastHit { collider = box, distance = distance, point = origin + dir * distance };
                }
            }
            return found;
        }

        // Slab test of a ray against the box -extents..extents; the distance to where the ray enters it (0 if it starts inside).
        private static bool HitBox(Vector3 origin, Vector3 dir, Vector3 extents, out float distance)
        {
            float enter = 0f;
            float exit = float.MaxValue;
            float[] o = { origin.x, origin.y, origin.z };
            float[] d = { dir.x, dir.y, dir.z };
            float[] e = { extents.x, extents.y, extents.z };
            for (int axis = 0; axis < 3; axis++)
            {
                if (Math.Abs(d[axis]) < 1e-8f)
                {
                    if (o[axis] < -e[axis] || o[axis] > e[axis])
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (-e[axis] - o[axis]) / d[axis];
                float t2 = (e[axis] - o[axis]) / d[axis];
                enter = Math.Max(enter, Math.Min(t1, t2));
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            distance = enter;
            return enter <= exit;
        }
    }
}
