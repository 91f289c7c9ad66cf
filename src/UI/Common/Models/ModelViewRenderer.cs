using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Models
{
    /// <summary>
    /// Renders the avatar layer of a model view with its own camera into a texture of the view's
    /// size, shown by a raw image behind the view's other children.
    /// </summary>
    public class ModelViewRenderer
    {
        private const float CameraDistance = 1000f;

        private readonly Camera camera;
        private readonly UIRawImage image;
        private RenderTexture texture;

        public ModelViewRenderer(Transform view, int layer)
        {
            image = UIRect.Create<UIRawImage>(view, "modelImage");
            image.RaycastTarget = false;
            image.SetAsFirstSibling();

            var cameraObject = new GameObject("modelCamera");
            cameraObject.layer = layer;
            cameraObject.transform.SetParent(view, false);
            camera = cameraObject.AddComponent<Camera>();
            camera.cullingMask = 1 << layer;
            camera.clearFlags = CameraClearFlags.SolidColor;
            camera.backgroundColor = Color.clear;
            camera.farClipPlane = CameraDistance * 2;
        }

        /// <summary>
        /// A new texture is made only when the size in whole pixels changes; the camera looks at
        /// the centre of the view.
        /// </summary>
        public void Resize(float width, float height)
        {
            image.Size = new Vector2(width, height);
            camera.transform.localPosition = new Vector3(width / 2, -height / 2, -CameraDistance);

            var pixelWidth = Mathf.Max(1, Mathf.RoundToInt(width));
            var pixelHeight = Mathf.Max(1, Mathf.RoundToInt(height));
            if (texture != null && texture.width == pixelWidth && texture.height == pixelHeight)
            {
                return;
            }

            Release();
            texture = new RenderTexture(pixelWidth, pixelHeight, 24, RenderTextureFormat.ARGB32);
            camera.targetTexture = texture;
            image.Texture = texture;
        }

        public void Release()
        {
            if (texture == null)
            {
                return;
            }

            camera.targetTexture = null;
            image.Texture = null;
            texture.Release();
            texture = null;
        }
    }
}
