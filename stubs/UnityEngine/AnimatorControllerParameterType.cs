// Stand-in for the Unity engine's AnimatorControllerParameterType: the value kinds of animator parameters.
namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }
}
