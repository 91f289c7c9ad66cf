// Stand-in for the Unity engine's Avatar: the bone mapping asset of an Animator; holds nothing here.
namespace UnityEngine
{
    public class Avatar : Object
    {
    }
}
