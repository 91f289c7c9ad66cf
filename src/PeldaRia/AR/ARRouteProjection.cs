using UnityEngine;

namespace PeldaRia.AR
{
    /// <summary>
    /// Matches a camera's projection to the route video, so AR objects line up with the picture.
    /// </summary>
    public static class ARRouteProjection
    {
        /// <summary>
        /// Vertical field of view of the route video in degrees. ARRouteData carries no lens data,
        /// so every frame uses the same value, the one the panorama view also starts from.
        /// </summary>
        public const float VideoFieldOfView = 60f;

        /// <summary>
        /// keepFieldOfView leaves a field of view the caller has set (e.g. a zoomed view) in place;
        /// the AR camera passes false to follow the video.
        /// </summary>
        public static void SetCameraProjection(this ARRoute route, float frame, Camera camera, bool keepFieldOfView)
        {
            if (camera == null || keepFieldOfView)
                return;

            camera.fieldOfView = VideoFieldOfView;
        }
    }
}
