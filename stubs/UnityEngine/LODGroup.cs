// Stand-in for the Unity engine's LODGroup: keeps its detail levels; nothing is drawn, so no level is picked.
namespace UnityEngine
{
    public class LODGroup : Component
    {
        private LOD[] lods = new LOD[0];

        // As in Unity, a copy is handed out, so changes take effect only through SetLODs.
        public LOD[] GetLODs()
        {
            return (LOD[])lods.Clone();
        }

        public void SetLODs(LOD[] scriptingLODs)
        {
            lods = scriptingLODs != null ? (LOD[])scriptingLODs.Clone() : new LOD[0];
        }
    }
}
