// Stand-in for the Unity engine's Camera: keeps its projection and clear settings; renders nothing.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public int cullingMask { get; set; } = -1;

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public float depth { get; set; }

        public float fieldOfView { get; set; } = 60f;

        public float farClipPlane { get; set; } = 1000f;

        public Color backgroundColor { get; set; }

        public bool orthographic { get; set; }

        public RenderTexture targetTexture { get; set; }
    }
}
