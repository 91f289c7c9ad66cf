// Stand-in for the Unity engine's NetworkReachability: whether the device has a network at all.
namespace UnityEngine
{
    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork
    }
}
