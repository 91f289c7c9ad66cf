// Stand-in for the Unity engine's AudioClip: a sound asset; sounds are not shipped, so it holds no samples.
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }
}
