/*
 * Places augmented-reality objects, route trajectory meshes and an optional 360 panorama over a
 * route video in a Unity scene. Awake loads materials, gets the video player through IoC and
 * builds the AR camera and a hidden panorama camera. SetArRoute must then supply the route and
 * video sync, because Update does nothing while Route is null. Each frame, Update turns the
 * player's frame into a route frame and recenters the scene through cameraPositionOffset so the
 * camera sits at a fixed point. It then refreshes the visible trajectory segments and every object
 * in arObjects. Objects made through CreateARObject go on layer 9, which both cameras cull to.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using PeldaRia.AR.Objects;
using PeldaRia.Maths;
using PeldaRia.UI.Controller;
using PeldaRia.Utils;
using PeldaRia.Video;
using UnityEngine;
using UnityEngine.Rendering;

namespace PeldaRia.AR
{
	public abstract class ARObjectsController : MonoBehaviourWithLog
	{
		protected Material matShadow;
		protected Material matModelMask;
        protected IVideoPlayer videoPlayer;
        protected IVideoSync videoSync;
        
        /// <summary>
        /// Update sets this to the route camera position minus CameraOriginOffset. Subtracting it
        /// from any route position therefore puts the current camera at CameraOriginOffset.
        /// </summary>
        protected Vector3 cameraPositionOffset;						// this is used to shift scene coordinate to 0, 0

		/// <summary>
		/// Every object made by AddArObject ends up here, and UpdateObjects walks all of them each
		/// frame.
		/// </summary>
		protected List<ARObject> arObjects = new List<ARObject>();
        
        private GameObject panoramaObject;							// 360 panorama object
        private Material panoramaMaterial;							// applied panorama material
        /// <summary>
        /// Captured only when no panorama is showing, so switching from one panorama to another
        /// still keeps the pre-panorama skybox for HidePanorama.
        /// </summary>
        private Material skyboxMaterialBackup;						// old material used before panorama mode

		// training objects
		public GameObject BikerFemalePrefab { get { return ARModelLoader.GetBikerFemaleTrainingPrefab(); } }
		public GameObject BikerMalePrefab { get { return ARModelLoader.GetBikerMaleTrainingPrefab(); } }
		public GameObject BikerBasicShadow { get { return ARModelLoader.GetBikerBasicShadowPrefab(); } }
		public GameObject RunnerFemalePrefab { get { return ARModelLoader.GetRunnerFemaleTrainingPrefab(); } }
		public GameObject RunnerMalePrefab { get { return ARModelLoader.GetRunnerMaleTrainingPrefab(); } }

		/// <summary>
		/// The AR camera is placed at (0, -100, 0) each frame, and scene content is shifted to
		/// match.
		/// </summary>
		private readonly Vector3 CameraOriginOffset = Vector3.up * -100f;

		/// <summary>
		/// SetArRoute sets this when the route has as many rear camera rotations as front ones.
		/// </summary>
		public bool AR360Version { get; private set; }								// is this 360 version of AR?
        public Camera UnityCamera { get; protected set; }
        public ARRoute Route { get; private set; }
		/// <summary>
		/// This is the route distance for the current frame shifted by
		/// FrameIndexDistanceCorrection, looked up through videoSync in Update.
		/// </summary>
		protected float CameraDistance { get; private set; }
		/// <summary>
		/// Added to the frame before the distance lookup, and copied onto every ARLaneObject in
		/// UpdateObjects.
		/// </summary>
		public float FrameIndexDistanceCorrection { get; set; }

		public float TargetCameraDistance { get; private set; }
        
        #region panorama
		public ARPanorama SelectedPanorama { get; private set; }                    // if not null a panorama is being shown
        public Camera PanoramaCamera { get; private set; }                          // panorama camera
        public bool PassedPanorama { get; set; }                                    // toogles if panorama has been passed

		/// <summary>
		/// SetArRoute sets this to 500 for 360 routes and to 200 otherwise.
		/// </summary>
		public float MaximumVisibilityDistance = 200;
        #endregion
        
        #region multi-lap event support

            /// <summary>
            /// This is passed to each object's UpdateVisibility. A lapCount of 1 or less reads as a
            /// single lap.
            /// </summary>
            public bool IsMultilap 
            {
				get 
				{
					return lapCount > 1;	
				}
			}

            /// <summary>
            /// ConfigureArGameObject moves each new AR object to this point, 1000 units above the
            /// origin.
            /// </summary>
            protected static readonly Vector3 DefaultObjectPosition = new Vector3(0, 1000, 0);

            public void SetMultiLap(int lapCount, double lapLength)
            {
                this.lapCount = lapCount;
                this.lapLength = lapLength;
            }

            protected int lapCount = 1;
            protected double lapLength;
            
        #endregion
        
        #region panorama
        
        /// <summary>
        /// Does nothing for a null panorama or one without a texture. The first call swaps the
        /// skybox for panoramaMaterial; later calls only change the texture. The panorama object is
        /// placed at the recentered route camera pose for the panorama's frame, combined with the
        /// panorama's own matrix.
        /// </summary>
        public virtual void ShowPanorama(ARPanorama panorama)
        {
            if (panorama == null || panorama.Texture == null)
                return;

            if (SelectedPanorama == null)
            {
                skyboxMaterialBackup = RenderSettings.skybox;
                RenderSettings.skybox = panoramaMaterial;
            }

            // At this point RenderSettings.skybox is panoramaMaterial, so the texture goes onto
            // the panorama shader.
            RenderSettings.skybox.SetTexture("_MainTex", panorama.Texture);

            SelectedPanorama = panorama;

            panoramaObject.SetActive(true);
            PanoramaCamera.fieldOfView = 60;

            // The panorama's local offset is rotated into the route camera's orientation and then
            // added to the recentered camera position for that frame.
            panoramaObject.transform.position = GetCameraPosition(panorama.Frame) + Route.GetCameraRotation(panorama.Frame) * panorama.Matrix.ExtractPosition();
            panoramaObject.transform.rotation = Route.GetCameraRotation(panorama.Frame) * panorama.Matrix.ExtractRotation();

            PassedPanorama = true;
            // The video renderer is hidden so that the skybox panorama is what shows behind the
            // layer-9 objects.
            if (videoPlayer != null)
            {
                videoPlayer.VideoRenderer.enabled = false;
            }
        }

        /// <summary>
        /// Does nothing when no panorama is shown. Otherwise it hides the panorama object and
        /// restores the skybox saved by the first ShowPanorama.
        /// </summary>
        public virtual void HidePanorama()
        {
            if (SelectedPanorama == null)
                return;

            panoramaObject.SetActive(false);
            RenderSettings.skybox = skyboxMaterialBackup;
            SelectedPanorama = null;
        }
        #endregion
        
        /// <summary>
        /// videoSync is not set here; it arrives through SetArRoute.
        /// </summary>
        protected virtual void Awake()
        {
			ambientIntensity = RenderSettings.ambientIntensity;
            matShadow = Resources.Load<Material>("Materials/RouteShadowsDepth");
            matModelMask = Resources.Load<Material>("Materials/ModelDepth");
            videoPlayer = IoC.Get<IVideoPlayer>();

            SetupCamera();
            SetupPanorama();
        }

        /// <summary>
        /// The camera renders only layer 9 (1 &lt;&lt; 9 = 512). It clears nothing, so at depth 1
        /// it draws over whatever lower-depth cameras have rendered.
        /// </summary>
        protected virtual void SetupCamera()
        {
            camGo = new GameObject("ARCamera");
            camGo.transform.parent = transform;
            UnityCamera = camGo.AddComponent<Camera>();
            UnityCamera.cullingMask = 1 << 9;
            UnityCamera.clearFlags = CameraClearFlags.Nothing;
            UnityCamera.depth = 1;
        }

		/// <summary>
		/// Reads the rotation part of the selected panorama's matrix, so SelectedPanorama must not
		/// be null. RenderPanorama calls this every frame while a panorama is shown.
		/// </summary>
		public virtual Quaternion GetPanoramaRotation()
		{
			return SelectedPanorama.Matrix.ExtractRotation();
		}

		/// <summary>
		/// Reads the translation part of the selected panorama's matrix, so SelectedPanorama must
		/// not be null.
		/// </summary>
		public virtual Vector3 GetPanoramaPosition()
		{
			return SelectedPanorama.Matrix.ExtractPosition();
		}

        /// <summary>
        /// The panorama object and its material are created only once, even if this is called
        /// again. Its camera also culls to layer 9 and has depth 99, so it renders after the AR
        /// camera at depth 1. The object starts inactive until ShowPanorama.
        /// </summary>
        private void SetupPanorama()
        {
            if (panoramaObject == null)
            {
                panoramaObject = new GameObject("Panorama", new[] { typeof(ClearWithSkybox) });
                PanoramaCamera = panoramaObject.AddComponent<Camera>();
                PanoramaCamera.clearFlags = CameraClearFlags.Nothing;
                PanoramaCamera.depth = 99;
                PanoramaCamera.cullingMask = 1 << 9;
                panoramaObject.transform.SetParent(gameObject.transform);
            }

            panoramaObject.SetActive(false);

            if (panoramaMaterial == null)
            {
                panoramaMaterial = new Material(Shader.Find("Skybox/Panorama"));
            }
        }

        protected virtual GameObject GetCustomModelFromURL(string assetUrl)
		{
            return ARCustomModelLoader.GetModelForUrl(assetUrl);
        }

		/// <summary>
		/// This overload uses zero position and rotation offsets, unit scale and zero manual
		/// visibility.
		/// </summary>
		protected virtual ARObject CreateARObject(ARObjectType objType, string customUrl, float distance = 0)
		{
			return CreateARObject(objType, distance, Vector3.zero, Vector3.zero, Vector3.one, 0, customUrl);
		}

        /// <summary>
        /// Picks a model by type, then parents it, registers it and returns it. Gates with a URL
        /// try the custom model first and fall back to the built-in prefab. Custom returns null
        /// when the URL yields no model.
        /// </summary>
        protected virtual ARObject CreateARObject(ARObjectType objType, float distance, Vector3 positionOffset, Vector3 rotationOffset, Vector3 scale, float manualVisibility, string customUrl)
        {
            GameObject arGameObject = null;
            bool isCustomModel = false;

            if (objType == ARObjectType.Sign)
            {
                arGameObject = Instantiate(Resources.Load<GameObject>("Models/RouteSign/RouteSign"));
            }
            else if (objType == ARObjectType.SplitGate)
            {
                if (!string.IsNullOrEmpty(customUrl))
                {
                    var gate = GetCustomModelFromURL(customUrl);
                    if (gate == null)
                    {
                        arGameObject = Instantiate(Resources.Load<GameObject>("Models/Gate/SplitGate"));
                        // The fallback gate overrides the caller's offsets. With CameraHeight 1.5,
                        // for example, the offset becomes (0, -1.5, 0), one and a half units below
                        // the camera line, with a -90 degree X rotation.
                        positionOffset = Vector3.up * Route.CameraHeight * -1;
                        rotationOffset = new Vector3(-90, 0, 0);
                        scale = Vector3.one;
                    }
                    else
                    {
                        arGameObject = Instantiate(gate);
                        isCustomModel = true;
                        // A unit scale counts as "not given", so the custom model's own localScale
                        // is kept. An explicitly requested unit scale therefore can't be told
                        // apart.
                        if (scale == Vector3.one)
                            scale = gate.transform.localScale;
                    }
                }
                else
                {
                    arGameObject = Instantiate(Resources.Load<GameObject>("Models/Gate/SplitGate"));
                }
            }
            else if (objType == ARObjectType.FinishGate)
            {
                if (!string.IsNullOrEmpty(customUrl))
                {
                    var gate = GetCustomModelFromURL(customUrl);
                    if (gate == null)
                    {
                        arGameObject = Instantiate(Resources.Load<GameObject>("Models/Gate/FinishGate"));
                        positionOffset = Vector3.up * Route.CameraHeight * -1;
                        rotationOffset = new Vector3(-90, 0, 0);
                        scale = Vector3.one;
                    }
                    else
                    {
                        arGameObject = Instantiate(gate);
                        isCustomModel = true;
                        if (scale == Vector3.one)
                            scale = gate.transform.localScale;
                    }
                }
                else
                {
                    arGameObject = Instantiate(Resources.Load<GameObject>("Models/Gate/FinishGate"));
                }
            }
            else if (objType == ARObjectType.Bariccade)
            {
                arGameObject = Instantiate(Resources.Load<GameObject>("Models/Barricade/Barricade"));
            }
			else if (objType == ARObjectType.Sphere)
			{
                arGameObject = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                // Primitives use the matShadow material, the same default that
                // GetTrajectoryMaterial returns, and neither cast nor receive shadows.
                var mat = matShadow;
			    arGameObject.GetComponent<MeshRenderer>().material = mat;
                arGameObject.GetComponent<MeshRenderer>().shadowCastingMode = ShadowCastingMode.Off;
                arGameObject.GetComponent<MeshRenderer>().receiveShadows = false;
            }
			else if (objType == ARObjectType.Box)
			{
			    arGameObject = GameObject.CreatePrimitive(PrimitiveType.Cube);

				var mat = matShadow;
                arGameObject.GetComponent<MeshRenderer>().material = mat;
                arGameObject.GetComponent<MeshRenderer>().shadowCastingMode = ShadowCastingMode.Off;
                arGameObject.GetComponent<MeshRenderer>().receiveShadows = false;
			}
            else if (objType == ARObjectType.Custom)
            {
                GameObject go = GetCustomModelFromURL(customUrl);
                if (go == null)
                    return null;
                
                arGameObject = Instantiate(go);
				isCustomModel = true;
				if (scale == Vector3.one)
					scale = arGameObject.transform.localScale;
            }
            ConfigureArGameObject(arGameObject);
            // The URL is stored only when a custom model was actually used; a fallback gate
            // records null.
            return AddArObject(arGameObject, objType, distance, positionOffset, rotationOffset, scale, manualVisibility, isCustomModel ? customUrl : null);
        }

        /// <summary>
        /// Loads a prefab from a Resources path and returns null when none is found. The object is
        /// registered as Custom with no URL.
        /// </summary>
        protected virtual ARObject CreateARObject(string path, float distance, Vector3 positionOffset, Vector3 rotationOffset, Vector3 scale, float manualVisibility)
        {
            var prefab = Resources.Load<GameObject>(path);
            if (prefab == null)
                return null;
            var arGameObject = Instantiate(prefab);
            ConfigureArGameObject(arGameObject);
            return AddArObject(arGameObject, ARObjectType.Custom, distance, positionOffset, rotationOffset, scale, manualVisibility, null);
        }
        
        /// <summary>
        /// Sets layer 9 on the whole hierarchy, including inactive children (the true argument), so
        /// the layer-9 cameras see every part. The object is parented under this controller.
        /// </summary>
        private void ConfigureArGameObject(GameObject arGameObject)
        {
            arGameObject.layer = 9;
            foreach (var child in arGameObject.GetComponentsInChildren<Transform>(true))
                child.gameObject.layer = 9;

            arGameObject.transform.parent = transform;
            arGameObject.transform.position = DefaultObjectPosition;
        }

        /// <summary>
        /// Route and videoSync may still be null if this runs before SetArRoute; SetArRoute later
        /// fills them in for every listed object.
        /// </summary>
        private ARObject AddArObject(GameObject arGameObject, ARObjectType objType, float distance, Vector3 positionOffset, Vector3 rotationOffset, Vector3 scale, float manualVisibility, string customUrl)
        {
            var arObject = arGameObject.AddComponent<SimpleRendererObject>();
			arObject.ObjectType = objType;
            arObject.Distance = distance;
            arObject.PositionOffset = positionOffset;
            arObject.RotationOffset = rotationOffset;
            arObject.Scale = scale;
            arObject.ManualVisibility = manualVisibility;
            arObject.CustomUrl = customUrl;
            arObject.Route = Route;
            arObject.VideoSync = videoSync;

            SetObjectAmbientLighting(arObject);

            arObjects.Add(arObject);
            return arObject;
        }
        
		/// <summary>
		/// Works only when the route has spherical harmonics. The SH entry comes from the video
		/// frame at the object's distance, truncated; for example, frame 120.7 gives index 120.
		/// Coefficients scaled by the current ambient intensity go into one property block, which
		/// is applied to renderers on the object itself but not on its children.
		/// </summary>
		private void SetObjectAmbientLighting(ARObject arObj)
		{
			if (Route != null)
			{
				if (Route.SphericalHarmonics != null)
				{
					// With SH data present, VideoSync must be non-null and the index must fall
					// inside the SphericalHarmonics array.
					var idx = (int)arObj.VideoSync.GetVideoFrameAtDistance(arObj.Distance);
					var renderers = arObj.GetComponents<Renderer>();
					var prop = new MaterialPropertyBlock();

					SHUtils.SetSHCoefficientsToPropertyBlock(Route.SphericalHarmonics[idx], prop, RenderSettings.ambientIntensity);

					foreach (var it in renderers)
					{
						it.SetPropertyBlock(prop); // apply SH data to meshes
					}
				}	
			}
		}

		/// <summary>
		/// Stores the route and sync and picks 360 or normal visibility limits; the model limit is
		/// a static on ARObject and so is shared. With a non-null route, it rebinds and relights
		/// existing objects and creates the trajectory container.
		/// </summary>
		public virtual void SetArRoute(ARRoute route, IVideoSync videoSync)
        {
            Route = route;
            this.videoSync = videoSync;

            // A route counts as 360 when its rear rotation array exists and has the same length as
            // its front one.
            if (Route != null && Route.CameraRotationsRear != null && Route.CameraRotationsRear.Length == Route.CameraRotations.Length)
            {
                AR360Version = true;
                ARObject.MaxDistanceVisibilityModels = 200;
                MaximumVisibilityDistance = 500;
            }
            else
            {
                AR360Version = false;
                ARObject.MaxDistanceVisibilityModels = 80;
				MaximumVisibilityDistance = 200;
            }

            // A null route keeps the non-360 limits and creates no trajectory container, which
            // leaves Update idle.
            if(route == null)
                return;
            
            foreach (var it in arObjects)
            {
                it.VideoSync = videoSync;
                it.Route = route;
                SetObjectAmbientLighting(it);
            }

            // CreateTrajectory parents meshes under this object, so a route must be set before any
            // trajectory is built.
            trajectoryObject = new GameObject("TrajectoryMesh");
            trajectoryObject.transform.parent = transform;
            trajectoryObject.layer = 9;
        }
        
        /// <summary>
        /// The panorama camera is placed at the recentered route position for the panorama frame
        /// minus VideoFrameOffset, plus the panorama offset rotated by the route camera rotation.
        /// </summary>
        private void RenderPanorama()
        {
            PanoramaCamera.transform.position = GetCameraPosition(SelectedPanorama.Frame - Route.VideoFrameOffset) + Route.GetCameraRotation(SelectedPanorama.Frame) * GetPanoramaPosition();
            Quaternion localRotation = GetPanoramaRotation();
            // Matrix4x4.Rotate(Quaternion.Euler(0, -90, 0)) is the right-hand factor, so it
            // applies to directions before the panorama and route rotations.
            Matrix4x4 matrix = Matrix4x4.Rotate(Route.GetCameraRotation(SelectedPanorama.Frame) * localRotation) * Matrix4x4.Rotate(Quaternion.Euler(0, -90, 0));
            RenderSettings.skybox.SetMatrix("_Matrix", matrix); 
        }
        
        /// <summary>
        /// Each object gets the current recentering offset. Box and Sphere objects are deactivated
        /// while a panorama shows. Objects with more than one time transform are moved by frame.
        /// All others have their visibility updated, then are activated or deactivated through
        /// IsArObjectActive.
        /// </summary>
        protected virtual void UpdateObjects(float videoFrame, float visibilityRear, float visibilityFront)
        {
            foreach (var arObj in arObjects)
            {
                arObj.CameraPositionOffset = this.cameraPositionOffset;
				var arLaneObj = arObj as ARLaneObject;
				if (arLaneObj != null)
				{
					arLaneObj.FrameIndexDistanceCorrection = FrameIndexDistanceCorrection;
				}

				if (SelectedPanorama != null && (arObj.ObjectType == ARObjectType.Box || arObj.ObjectType == ARObjectType.Sphere))
                {
                    arObj.gameObject.SetActive(false);
                    continue;
                }

                if (arObj.TimeTransforms != null && arObj.TimeTransforms.Length > 1)
                    arObj.UpdateByTimeDefinitions(videoFrame);

                arObj.UpdateVisibility(videoFrame, visibilityRear, visibilityFront, IsMultilap);

                bool isActive = IsArObjectActive(arObj);
                arObj.gameObject.SetActive(isActive);
            }
        }

        /// <summary>
        /// An object is active only when its visibility level is positive.
        /// </summary>
        protected virtual bool IsArObjectActive(ARObject arObject)
        {
            return arObject.VisibilityLevel > 0;
        }

		/// <summary>
		/// Position holds where the mesh was when it was created. UpdateTrajectory places the mesh
		/// at Position minus cameraPositionOffset each frame.
		/// </summary>
		public class Segment 
		{
			public GameObject GameObject;
			public Vector3 Position;

			public Segment(GameObject gameObject, Vector3 position) 
			{
				GameObject = gameObject;
				Position = position;
			}
		}

		/// <summary>
		/// Keyed by segment index; UpdateTrajectory keeps only the currently visible range.
		/// </summary>
		protected Dictionary<int, Segment> trajectorySegments = new Dictionary<int, Segment>();

		/// <summary>
		/// Builds the mesh for one route segment, puts it under trajectoryObject on layer 9 without
		/// shadows, and gives it the material from GetTrajectoryMaterial. The margin defaults to
		/// NaN and is passed on unchanged.
		/// </summary>
		protected virtual GameObject CreateTrajectory(int segment, float lOffset, float rOffset, float margin = float.NaN)
		{
			var mesh = ARMeshFactory.CreateTrajectory(Route, segment, lOffset, rOffset, margin);
			mesh.transform.parent = trajectoryObject.transform;
			mesh.layer = 9;
			mesh.GetComponent<MeshRenderer>().shadowCastingMode = ShadowCastingMode.Off;
			mesh.GetComponent<MeshRenderer>().material = GetTrajectoryMaterial();
			return mesh;
		}

		protected GameObject trajectoryObject;
		protected virtual Material GetTrajectoryMaterial()
		{
			var mat = matShadow;
			return mat;
		}

		private float ambientIntensity;

        /// <summary>
        /// Runs only once a route is set. The route frame is the player frame minus
        /// VideoFrameOffset; for example, 500 - 20 = 480. While a panorama shows, the frame is
        /// pinned to the panorama's frame and only the panorama camera moves. Trajectory is updated
        /// before objects.
        /// </summary>
        protected virtual void Update()
        {
            if (Route == null)
                return;

            float frame = videoPlayer.CurrentFrame - Route.VideoFrameOffset;

            if (SelectedPanorama != null)
            {
                frame = SelectedPanorama.Frame;
                // The offset makes GetCameraPosition(frame) come out at exactly
                // CameraOriginOffset.
                cameraPositionOffset = Route.GetCameraPosition(frame) - CameraOriginOffset;
                RenderPanorama();
            }
            else
            {
                cameraPositionOffset = Route.GetCameraPosition(frame) - CameraOriginOffset;

                UnityCamera.transform.position = CameraOriginOffset;
                // The rear video uses the rear rotation track, and the front video uses the normal
                // one.
                UnityCamera.transform.rotation = videoPlayer.IsRear ? Route.GetCameraRotationRear(frame) : Route.GetCameraRotation(frame);
                Route.SetCameraProjection(frame, UnityCamera, false);
            }

			CameraDistance = videoSync.GetDistanceForVideoFrame(frame + FrameIndexDistanceCorrection);

			float visibilityFront = Route.GetVisibility(frame);
            // This caps a positive infinity at float.MaxValue; finite values pass through
            // unchanged.
            visibilityFront = Mathf.Min(float.MaxValue, visibilityFront);

            // While a panorama shows, both directions use 1000 on 360 routes or the panorama's own
            // counts. Otherwise the side the video faces takes the route visibility and the
            // opposite side a fixed 200.
            float visibility = SelectedPanorama != null ? ( AR360Version ? 1000 : SelectedPanorama.VisibilityFramesFront) : (videoPlayer.IsRear ? (float)200 : visibilityFront);
			float visibilityRear = SelectedPanorama != null ? ( AR360Version ? 1000 : SelectedPanorama.VisibilityFramesRear) : (videoPlayer.IsRear ? visibilityFront : (float)200);

			// set default panorama  visibility
			if(visibility == 0 && !videoPlayer.IsRear)
				visibility = 600;

			// Only the side the video faces gets the 600 default when its value is zero.
			if(visibilityRear == 0 && videoPlayer.IsRear)
				visibilityRear = 600;

			// The trajectory range is driven by the front visibility value.
			UpdateTrajectory(frame, visibility);
			UpdateObjects(frame, visibilityRear, visibility);
        }

        /// <summary>
        /// Recenters a route camera position; for the current frame this equals CameraOriginOffset.
        /// </summary>
        protected Vector3 GetCameraPosition(float frame)
        {
            return (Route.GetCameraPosition(frame)) - cameraPositionOffset;
        }

        /// <summary>
        /// Gets the visible segment range from the route, destroys meshes outside it, builds
        /// missing ones, then re-offsets all. For example, going from segments 3-7 to 5-9 destroys
        /// 3 and 4 and creates 8 and 9.
        /// </summary>
        private void UpdateTrajectory(float frame, float defaultVisibility)
        {
            int firstSegment, lastSegment;
            Route.GetVisibleSlamSegments((int)frame, out firstSegment, out lastSegment, defaultVisibility);

            // remove old segments
            List<int> segmentsToDestroy = new List<int>();
            // Ids are collected first because removing from a Dictionary while enumerating its
            // Keys throws InvalidOperationException.
            foreach (var id in trajectorySegments.Keys)
                if (id < firstSegment || id > lastSegment)
                    segmentsToDestroy.Add(id);
            foreach (var id in segmentsToDestroy)
            {
                Destroy(trajectorySegments[id].GameObject);
                trajectorySegments.Remove(id);
            }

            for (int i = firstSegment; i <= lastSegment; i++)
            {
                if (!trajectorySegments.ContainsKey(i))
                {
                    var go = CreateTrajectory(i, 0f, 0f);
                    // The offset is later subtracted from this stored value rather than from the
                    // mesh's current position, so it does not build up from frame to frame.
                    var seg = new Segment(go, go.transform.position);
                    trajectorySegments.Add(i, seg);
                }
            }
            
            // update trajectory camera offset
            foreach (var id in trajectorySegments.Keys)
            {
                var seg = trajectorySegments[id];
                seg.GameObject.transform.position = seg.Position - cameraPositionOffset;
            }
        }

        /// <summary>
        /// This holds the GameObject created by SetupCamera for the AR camera.
        /// </summary>
        private GameObject camGo;
    }
}
