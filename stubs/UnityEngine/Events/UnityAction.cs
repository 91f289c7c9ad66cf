// Stand-in for the Unity engine's UnityAction: the callback delegates that UnityEvents call.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
