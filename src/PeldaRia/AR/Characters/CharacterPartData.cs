/*
 * Holds per-part setup for a character model: which body or equipment part it is, which skeleton
 * it targets, its levels of detail and which renderers take swappable materials. Each LodData
 * level groups plain renderers, skinned mesh renderers tagged with integer indexes, and mesh
 * renderers with an integer list beside them. It also offers linear lookups by renderer reference.
 */
using PeldaRia.UI.Controller;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PeldaRia.AR.Characters
{
    public class CharacterPartData : MonoBehaviourWithLog
    {
        public PartType ModelPart;
        public SkeletonSource SkeletonType;
        /// <summary>
        /// Sized to four levels by default; the array elements themselves are not constructed here.
        /// </summary>
        public LodData[] LodLevels = new LodData[4];
        public Renderer[] ChangableMaterialRenderers;

        public enum PartType
        {
            Jersey,
            Bibs,
            Helmet,
            Shoes,
            Glasses,
            Gloves,
            Socks,
            Body,
            Watch,
            Bike,
            Wheels,
            Frame,
            Hair,
            Head
        }

        public enum SkeletonSource
        {
            MaleBiker,
            FemaleBiker,
            MaleRunner,
            FemaleRunner,
        }

        [Serializable]
        public class SkinnedMeshIndexedRenderer
        {
            public SkinnedMeshRenderer skinnedMeshRenderer;
            /// <summary>
            /// Defaults to -1 until a root index is assigned.
            /// </summary>
            public int RootIndex = -1;
            public int[] indexes;
        }

        [Serializable]
        public class LodData
        {
            public List<Renderer> LodRenderers = new List<Renderer>();
            public List<SkinnedMeshIndexedRenderer> SkinnedMeshRenderers = new List<SkinnedMeshIndexedRenderer>();
            public List<MeshRenderer> MeshRenderers = new List<MeshRenderer>();
            public List<int> MeshRenderersIndexes = new List<int>();

            /// <summary>
            /// Compares by reference against each wrapped renderer and stops at the first match; an
            /// empty list gives false.
            /// </summary>
            public bool ContainSkinnedMesh(SkinnedMeshRenderer rendererToCompare)
            {
                foreach (var smr in SkinnedMeshRenderers)
                {
                    if (smr.skinnedMeshRenderer == rendererToCompare)
                        return true;
                }

                return false;
            }

            /// <summary>
            /// Searches the list passed in, not this level's own SkinnedMeshRenderers. Returns the
            /// first matching position, or -1 when the renderer is absent or the list is empty.
            /// </summary>
            public int GetIndexOfSkinnedMeshRendererFromList(SkinnedMeshRenderer rendererToCompare, List<SkinnedMeshIndexedRenderer> cachedList)
            {
                for (int i = 0; i < cachedList.Count; i++)
                {
                    if (cachedList[i].skinnedMeshRenderer == rendererToCompare)
                        return i;
                }

                return -1;
            }
        }
    }
}
