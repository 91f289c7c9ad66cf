// Stand-in for the Unity engine's SceneManager: the player has the one scene the host builds; scenes are not loaded or switched.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static Scene GetActiveScene()
        {
            return new Scene("MainScene", 0);
        }
    }
}
