// Stand-in for the Unity engine's WaitForEndOfFrame: a coroutine resumes at the end of the current frame.
namespace UnityEngine
{
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}
