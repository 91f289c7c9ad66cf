// Stand-in for the Unity engine's RuntimeInitializeLoadType: when a [RuntimeInitializeOnLoadMethod] method runs.
namespace UnityEngine
{
    public enum RuntimeInitializeLoadType
    {
        AfterSceneLoad = 0,
        AfterAssembliesLoaded = 2
    }
}
