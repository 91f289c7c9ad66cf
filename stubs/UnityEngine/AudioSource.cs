// Stand-in for the Unity engine's AudioSource: keeps its clip and settings; plays nothing, so it is never playing.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public bool playOnAwake { get; set; } = true;

        public bool isPlaying => false;

        // How many times Play was called (nothing is heard).
        public int PlayCount { get; private set; }

        public void Play()
        {
            PlayCount++;
        }
    }
}
