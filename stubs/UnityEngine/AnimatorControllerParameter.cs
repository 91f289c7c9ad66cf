// Stand-in for the Unity engine's AnimatorControllerParameter: one parameter of an animator's controller.
namespace UnityEngine
{
    public class AnimatorControllerParameter
    {
        public AnimatorControllerParameterType type { get; set; }

        public int nameHash { get; set; }
    }
}
