// Stand-in for the Unity engine's SceneManager: a caller imports the namespace but calls none of it.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}
