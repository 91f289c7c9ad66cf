/*
 * Renders a 3D model prefab into a RenderTexture that is shown as this raw image. Setup, which
 * subclasses call from Initialize, builds a separate container holding a rotated model holder, the
 * lights and a camera, and puts the model on one layer. The camera and lights cull everything
 * except that layer, so only the model is drawn. PlayAnimation and GetCurrentAnimationLength
 * forward to the AnimatedModelComponent on the instantiated prefab. OnDestroy releases the texture
 * and removes the container.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Career
{
	public class RenderedTextureModelAnimatorView : UIRawImageView
	{
		AnimatedModelComponent animatedModel;
		Camera camera;
		Transform container;
		Light[] lights;
		Transform modelContainer;
		Transform modelTransform;
		RenderTexture renderTexture;

		/// <summary>
		/// The container is created without a parent, so destroying this view does not remove it;
		/// it has to be destroyed here.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (renderTexture)
			{
				renderTexture.Release();
			}

			if (container)
			{
				Destroy(container.gameObject);
			}
		}

		/// <summary>
		/// If the prefab fails to load, Setup returns before creating anything, which leaves
		/// animatedModel null for PlayAnimation and GetCurrentAnimationLength.
		/// </summary>
		protected void Setup(string name, string modelPath, Vector2Int textureSize, Vector3 position, Vector3 modelRotation, int layer, CameraSetup cameraSetup, LightSetup[] lightSetups)
		{
			// Recursively moves the model and all its descendants onto the layer, so the camera's
			// culling mask matches every renderer in the model.
			void SetLayer(Transform parentTransform)
			{
				parentTransform.gameObject.layer = layer;
				foreach (Transform child in parentTransform)
				{
					SetLayer(child);
				}
			}

			var prefab = Resources.Load<GameObject>(modelPath);
			if (!prefab)
			{
				return;
			}

			// Render texture
			renderTexture = new RenderTexture(textureSize.x, textureSize.y, 16, RenderTextureFormat.ARGB32)
			{
				antiAliasing = 2
			};
			renderTexture.Create();
			Texture = renderTexture;

			// Container
			container = new GameObject(name).transform;
			// The container has no parent, so this local position is also its world position.
			container.localPosition = position;

			// Model container
			modelContainer = new GameObject(name).transform;
			modelContainer.SetParent(container, false);
			// The rotation is applied to the model holder rather than the container, so it turns
			// only the model and leaves the lights and camera where they are.
			modelContainer.localRotation = Quaternion.Euler(modelRotation);

			// Lights
			lights = new Light[lightSetups.Length];
			for (var lightIndex = 0; lightIndex < lightSetups.Length; lightIndex++)
			{
				var lightSetup = lightSetups[lightIndex];

				var light = new GameObject("Light " + lightIndex).AddComponent<Light>();
				var lightForm = light.transform;
				lightForm.SetParent(container);
				// The mask has only the layer's bit set. For example, layer 23 gives 1 << 23, so
				// the light affects only objects on that layer.
				light.cullingMask = 1 << layer;
				light.type = lightSetup.Type;
				light.intensity = lightSetup.Intensity;
				lightForm.localPosition = lightSetup.Position;
				light.transform.localRotation = Quaternion.Euler(lightSetup.Rotation);
				lights[lightIndex] = light;
			}

			// Camera
			camera = new GameObject("Camera").AddComponent<Camera>();
			var cameraForm = camera.transform;
			cameraForm.SetParent(container);
			// Clearing to a transparent colour keeps the texture see-through wherever the model is
			// not drawn.
			camera.clearFlags = CameraClearFlags.Color;
			camera.backgroundColor = Color.clear;
			camera.cullingMask = 1 << layer;
			// An FOV of zero or less selects an orthographic camera, and fieldOfView is then left
			// unset.
			camera.orthographic = cameraSetup.FOV <= 0;
			if (!camera.orthographic)
			{
				camera.fieldOfView = cameraSetup.FOV;
			}
			cameraForm.localPosition = cameraSetup.Position;
			cameraForm.localRotation = Quaternion.Euler(cameraSetup.Rotation);
			camera.targetTexture = renderTexture;

			// Instantiating under the model holder makes the model inherit modelRotation.
			modelTransform = Instantiate(prefab, modelContainer).GetComponent<Transform>();
			SetLayer(modelTransform);

			// This is null if the prefab root lacks the component, and both forwarding methods
			// below depend on it.
			animatedModel = modelTransform.GetComponent<AnimatedModelComponent>();

			// Raycasts are turned off on both the view and its RawImage, so the picture does not
			// catch pointer input.
			RaycastTarget = false;
			RawImage.RawImageComponent.raycastTarget = false;
		}

		public void PlayAnimation(int id)
		{
			animatedModel.Play(id);
		}

		public float GetCurrentAnimationLength()
		{
			return animatedModel.GetCurrentAnimationLength();
		}
	}

	/// <summary>
	/// Camera settings for Setup. An FOV of zero or less means orthographic, and Position and
	/// Rotation are relative to the container.
	/// </summary>
	public readonly struct CameraSetup
	{
		public readonly float FOV;
		public readonly Vector3 Position;
		public readonly Vector3 Rotation;

		public CameraSetup(float fov, Vector3 position, Vector3 rotation)
		{
			FOV = fov;
			Position = position;
			Rotation = rotation;
		}
	}

	/// <summary>
	/// Settings for one light in Setup. Position and Rotation are relative to the container, and
	/// Rotation is in Euler degrees.
	/// </summary>
	public readonly struct LightSetup
	{
		public readonly LightType Type;
		public readonly float Intensity;
		public readonly Vector3 Position;
		public readonly Vector3 Rotation;

		public LightSetup(LightType type, float intensity, Vector3 position, Vector3 rotation)
		{
			Type = type;
			Intensity = intensity;
			Position = position;
			Rotation = rotation;
		}
	}
}
