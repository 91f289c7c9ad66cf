// Stand-in for the Unity engine's SpriteMeshType: the mesh a sprite is drawn with (nothing is drawn here).
namespace UnityEngine
{
    public enum SpriteMeshType
    {
        FullRect,
        Tight
    }
}
