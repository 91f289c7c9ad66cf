using System;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Map
{
    /// <summary>
    /// The route map behind the dashboard and the training screen: one object (on the map layer)
    /// with its own camera. The dashboard gives it the route to show (SetData); a training
    /// initializes it with its riders and screen, lets it follow a rider, zooms it out or towards
    /// the video (ZoomToVideoState 0 = map, 1 = video) and deinitializes it when it closes.
    /// </summary>
    public class RouteMapController : MonoBehaviour
    {
        private const int MapLayer = 8;

        private RidersUpdateResolver updateResolver;
        private UIRect screen;

        public Camera UnityCamera { get; private set; }

        /// <summary>
        /// The route shown, null before SetData.
        /// </summary>
        public RouteDetailData Route { get; private set; }

        /// <summary>
        /// True once the map of the route set by SetData is loaded; MapLoadedAction is called then.
        /// </summary>
        public bool MapLoaded { get; private set; }

        public Action MapLoadedAction { get; set; }

        /// <summary>
        /// Shows the whole route instead of following FollowedRider.
        /// </summary>
        public bool ZoomOutMode { get; set; } = true;

        public float ZoomToVideoState { get; set; }

        public IRouteRider FollowedRider { get; set; }

        /// <summary>
        /// User id of the group ride's leader, whose pin is marked; -1 for none.
        /// </summary>
        public int GroupLeaderUserId { get; set; } = -1;

        private void Awake()
        {
            GameObject cameraGameObject = new GameObject("MapCamera");
            cameraGameObject.layer = MapLayer;
            cameraGameObject.transform.SetParent(transform);
            UnityCamera = cameraGameObject.AddComponent<Camera>();
            // The camera sees the map layer only.
            UnityCamera.cullingMask = 1 << MapLayer;
        }

        public void SetData(RouteDetailData route)
        {
            if (route == Route && MapLoaded)
            {
                return;
            }
            Route = route;
            MapLoaded = route != null;
            if (MapLoaded)
            {
                MapLoadedAction?.Invoke();
            }
        }

        public void Initialize(RidersUpdateResolver updateResolver, UIRect screen)
        {
            this.updateResolver = updateResolver;
            this.screen = screen;
        }

        public void DeInitialize()
        {
            updateResolver = null;
            screen = null;
            FollowedRider = null;
            GroupLeaderUserId = -1;
            ZoomToVideoState = 0f;
        }
    }
}
