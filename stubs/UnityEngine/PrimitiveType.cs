// Stand-in for the Unity engine's PrimitiveType: the built-in shapes of GameObject.CreatePrimitive.
namespace UnityEngine
{
    public enum PrimitiveType
    {
        Sphere = 0,
        Cube = 3
    }
}
