/*
 * Handles a plain route object. On Start it gathers its renderers; each frame after the base
 * update it hides them at visibility zero or shows them. When the level has changed, it also sets
 * their material alpha to that level. Boxes, spheres and objects whose name contains chunk_segment
 * are shown and hidden but never faded.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PeldaRia.AR.Objects
{
    public class SimpleRendererObject : ARObject
    {
        private Renderer[] renderers;
        private float previousVisibilityLevel = -1;
        private bool visibilityChangeEnabled;

        void Start()
        {
            var rs = new List<Renderer>();

            var r = GetComponent<Renderer>();
            if (r != null)
                rs.Add(r);

            foreach (var renderer in GetComponentsInChildren<Renderer>())
            {
                if (renderer != null)
                    rs.Add(renderer);
            }

            renderers = rs.ToArray();

            // Decided once in Start from ObjectType and name; later changes to either are not
            // picked up.
            visibilityChangeEnabled = (ObjectType != ARObjectType.Box && ObjectType != ARObjectType.Sphere && !name.Contains("chunk_segment"));
        }

        protected override void Update()
        {
            base.Update();

            foreach (var renderer in renderers)
            {
                // Only an exact zero hides; any other level, including values above 1, shows the
                // renderer.
                if (VisibilityLevel == 0)
                {
                    renderer.enabled = false;
                }
                else
                {
                    // optimization
                    if (visibilityChangeEnabled && previousVisibilityLevel != VisibilityLevel)
                    {
                        // renderer.material gives the renderer its own material instance, so this
                        // alpha write does not reach other objects using the shared material.
                        var color = renderer.material.color;
                        color.a = VisibilityLevel;
                        renderer.material.color = color;
                    }

                    renderer.enabled = true;
                }
            }

            // Stored after every renderer has taken the new alpha.
            if (VisibilityLevel != 0)
                previousVisibilityLevel = VisibilityLevel;
        }
    }
}
