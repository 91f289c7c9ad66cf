/*
 * Places an AR object along a route by distance. It recomputes its pose each Unity Update from the
 * camera trajectory at the matching video frame, plus local position, rotation and scale offsets.
 * Setting Route, VideoSync or Distance re-runs SetFrame, which turns the distance into a video
 * frame; until both Route and VideoSync are set, no frame is computed and Update does nothing.
 * UpdateByTimeDefinitions can animate the offsets and distance from keyframes. UpdateVisibility
 * computes a smoothed 0–1 fade level from the object's frame relative to the playing frame, and
 * can switch the object onto the next lap's frames. ToObjectData converts the state into
 * serializable data types.
 */
using System;
using System.Linq;
using PeldaRia.Maths;
using PeldaRia.UI.Controller;
using PeldaRia.Video;
using Caliburn.Micro;
using UnityEngine;

namespace PeldaRia.AR
{
    public class ARObject : MonoBehaviourWithLog
    {
        public string Hash;

        public const int Layer = 9;
        public const int TestRidersLayer = 10;
        public static float MaxDistanceVisibilityModels = 80f;
        public const float VisibilityHidingTime = .2f;
        public const float VisibilityHidingeRange = .5f;

        protected IVideoSync videoSync;
        protected ARRoute route;
        /// <summary>
        /// Video frame at which the object sits, derived from Distance by SetFrame. It excludes any
        /// multi-lap shift.
        /// </summary>
        protected float frame;

        public IVideoPlayer VideoPlayer { get; set; }
        public ARObjectTimeTransform[] TimeTransforms { get; set; }
        public ARObjectType ObjectType { get; set; }
        public string CustomUrl { get; set; }
        public string ArName { get; set; }

        public Vector3 CameraPositionOffset { get; set; } 

        public float Frame
        {
            // In multi-lap mode the object is shown one lap later, so LastVideoFrame is added to
            // its base frame.
            get { return useMultilapTransform ? frame + videoSync.LastVideoFrame : frame; }
        }

        public float VisibilityLevel { get; protected set; }

        public float ManualVisibility { get; set; }

        public Vector3 PositionOffset = Vector3.zero;
        public Vector3 RotationOffset = Vector3.zero;
        public Vector3 Scale = Vector3.one;

        private float lastVisibilityLevel;

        private float distance;

        public ARRoute Route
        {
            get { return route; }
            set
            {
                // The early return avoids recomputing the frame when the same route is assigned
                // again.
                if (route == value)
                    return;
                route = value;
                SetFrame();
            }
        }

        public IVideoSync VideoSync
        {
            get { return videoSync; }
            set
            {
                if (videoSync == value)
                    return;
                videoSync = value;
                SetFrame();
            }
        }

        public float Distance
        {
            get { return distance; }
            set
            {
                if (distance == value)
                    return;
                distance = value;
                SetFrame();
            }
        }

        /// <summary>
        /// Resolves the video player from the Caliburn.Micro IoC container. GetVisibilityParameter
        /// reads its frame rate, so the player must be registered before this component awakes.
        /// </summary>
        protected virtual void Awake()
        {
            VideoPlayer = IoC.Get<IVideoPlayer>();
        }

        public virtual void UpdateTransform()
        {
            // Without a route there is no trajectory to place the object against.
            if (Route == null)
                return;
            
            var rotation = GetCameraRotation(frame);
            var position = GetFilteredCameraPosition(frame);

            // Offsets are in the camera's local frame: a PositionOffset of (1,0,0) moves the
            // object one unit along the trajectory's local x axis, whatever direction the route
            // faces.
            transform.rotation = rotation * Quaternion.Euler(RotationOffset);
            transform.position = position + rotation * PositionOffset;
            transform.localScale = Scale;
        }

        /// <summary>
        /// Cursor to the first keyframe whose Frame is after the current frame. It persists between
        /// calls, so forward playback scans only from where it left off.
        /// </summary>
        private int nextTimeDefIndex;

        public void UpdateByTimeDefinitions(float currentFrame)
        {
            if (TimeTransforms == null || TimeTransforms.Length == 0)
                return;

            // Resets the cursor when the array has shrunk below it, or when playback has moved
            // back before the previous keyframe (a seek), forcing a scan from the start.
            if (nextTimeDefIndex > TimeTransforms.Length - 1)
                nextTimeDefIndex = 0;

            if (nextTimeDefIndex > 0 && TimeTransforms[nextTimeDefIndex - 1].Frame > currentFrame)
                nextTimeDefIndex = 0;

            // Stops at the last index, so the cursor never passes the final keyframe.
            while (nextTimeDefIndex < TimeTransforms.Length - 1)
            {
                if (TimeTransforms[nextTimeDefIndex].Frame <= currentFrame)
                {
                    ++nextTimeDefIndex;
                    continue;
                }
                break;
            }

            // Index 0 here means the first keyframe is still ahead (or there is only one), so its
            // values are used unchanged.
            if (nextTimeDefIndex == 0)
            {
                Distance = TimeTransforms[0].Distance;
                PositionOffset = TimeTransforms[0].PositionOffset;
                Scale = TimeTransforms[0].Scale;
                RotationOffset = TimeTransforms[0].RotationOffset;
            }
            else
            {
                // Keyframes at frames 100 and 200 with currentFrame 150 give lerp 0.5. Clamping
                // holds the last keyframe's values once playback passes it.
                var lerp = Mathf.Clamp01((currentFrame - TimeTransforms[nextTimeDefIndex - 1].Frame)/
                                         (TimeTransforms[nextTimeDefIndex].Frame -
                                          TimeTransforms[nextTimeDefIndex - 1].Frame));

                // Assigning through the Distance property moves the object's frame along the route
                // via SetFrame.
                Distance = Mathf.Lerp(TimeTransforms[nextTimeDefIndex - 1].Distance,
                    TimeTransforms[nextTimeDefIndex].Distance, lerp);

                PositionOffset = Vector3.Lerp(TimeTransforms[nextTimeDefIndex - 1].PositionOffset,
                    TimeTransforms[nextTimeDefIndex].PositionOffset, lerp);

                Scale = Vector3.Lerp(TimeTransforms[nextTimeDefIndex - 1].Scale,
                    TimeTransforms[nextTimeDefIndex].Scale, lerp);

                // Rotation is interpolated per Euler component, not as a quaternion.
                RotationOffset = Vector3.Lerp(TimeTransforms[nextTimeDefIndex - 1].RotationOffset,
                    TimeTransforms[nextTimeDefIndex].RotationOffset, lerp);
            }
        }

        /// <summary>
        /// Inverse of UpdateTransform: it derives the offsets and scale that make UpdateTransform
        /// reproduce the object's current transform at its frame.
        /// </summary>
        public void UpdateOffsets()
        {
            if (Route == null || VideoSync == null)
                return;
            
            var rotation = Quaternion.Inverse(GetCameraRotation(frame));
            var position = GetFilteredCameraPosition(frame);

            RotationOffset = (rotation*transform.rotation).eulerAngles;
            PositionOffset = rotation * (transform.position - position);
            Scale = transform.localScale;
        }

        public void UpdateVisibility(float videoFrame, float visibilityRear, float visibilityFront, bool multiLap)
        {
            // A positive ManualVisibility replaces both the rear and front ranges with the same
            // value.
            if (ManualVisibility > 0f)
            {
                visibilityFront = ManualVisibility;
                visibilityRear = ManualVisibility;
            }

            // Caps the change in level at 5 per second, so a full fade from 0 to 1 takes at least
            // 0.2 s.
            var deltaVisibility = Time.deltaTime * 5f;

            var levelA = GetVisibilityParameter(frame, videoFrame, visibilityRear, visibilityFront, deltaVisibility);

            // The next lap is checked only when the object is hidden on the current one. It
            // switches to the multi-lap transform only if it becomes visible there.
            if (multiLap && levelA <= 0f)
            {
                var levelB = GetVisibilityParameter(frame + videoSync.LastVideoFrame, videoFrame, visibilityRear,
                    visibilityFront, deltaVisibility);
                levelA = Mathf.Max(levelA, levelB);

                if (levelA > 0f)
                    useMultilapTransform = true;
            }
            else
                useMultilapTransform = false;

            VisibilityLevel = levelA;

            // Stored so the next call can limit how far the level moves from this value.
            lastVisibilityLevel = VisibilityLevel;
        }

        protected virtual void Update()
        {
            if (Route == null || VideoSync == null)
                return;
            UpdateTransform();
        }

        protected bool useMultilapTransform;

        /// <summary>
        /// Both camera helpers add LastVideoFrame in multi-lap mode, so callers pass the base
        /// frame.
        /// </summary>
        protected Quaternion GetCameraRotation(float frame)
        {
            return Route.GetTrajectoryOrientation(useMultilapTransform ? frame + videoSync.LastVideoFrame : frame);
        }

        protected Vector3 GetFilteredCameraPosition(float frame)
        {
            return Route.GetFilteredCameraPosition(useMultilapTransform ? frame + videoSync.LastVideoFrame : frame) -
                   CameraPositionOffset;
        }
     
        private void SetFrame()
        {
            if (Route == null || VideoSync == null)
                return;
            // Converts the distance along the route into the video frame where the camera reaches
            // it.
            frame = VideoSync.GetVideoFrameAtDistance(Distance);
        }
        
        private float GetVisibilityParameter(float objectFrame, float videoFrame, float visibilityRear,
            float visibilityFront, float deltaVisibility)
        {
            // Objects behind the rear range go to 0 at once, with no smoothing.
            if (objectFrame < videoFrame - visibilityRear)
                return 0;
          
            // A non-positive front range means no front limit, and the level jumps straight to 1.
            if (visibilityFront <= 0f)
                return 1;

            // With ManualVisibility at -1 this clamps 0 into the band around the last level, so
            // the level moves toward 0 by at most deltaVisibility per call.
            if (ManualVisibility == -1)
                return Mathf.Clamp(0f, 
                    lastVisibilityLevel - deltaVisibility, 
                    lastVisibilityLevel + deltaVisibility);
            
            float level;

            // Ahead of the camera the object fades out over the last half second of frames before
            // the front limit. At videoFrame 1000, front 300 and 30 fps, start is 1285 and end is
            // 1300, so an object at frame 1290 gets 1 - 5/15 ≈ 0.67.
            if (objectFrame > videoFrame)
            {
                var start = videoFrame + visibilityFront - .5f * VideoPlayer.FrameRate;
                var end = videoFrame + visibilityFront;
                level = 1f - Mathf.Clamp01((objectFrame - start) / (end - start));
            }
            else
            {
                // Behind the camera it fades in over the half second of frames after the rear
                // limit, reaching 1 at rear limit + 0.5 × frame rate.
                var start = videoFrame - visibilityRear;
                var end = videoFrame - visibilityRear + .5f * VideoPlayer.FrameRate;
                level = Mathf.Clamp01((objectFrame - start) / (end - start));
            }

            // Limits the step from the previous level, giving the time-based fade.
            return Mathf.Clamp(level,
                lastVisibilityLevel - deltaVisibility,
                lastVisibilityLevel + deltaVisibility);
        }

        /// <summary>
        /// Builds the serializable form. Keyframes are converted and sorted by Frame, and a null
        /// TimeTransforms gives null TimeData.
        /// </summary>
        public virtual ARObjectData ToObjectData()
        {
            var result = new ARObjectData
            {
                Hash = Hash,
                Distance = Distance,
                ObjectTypeId = (int)ObjectType,
                PositionOffset = new VectorData(PositionOffset),
                RotationOffset = new VectorData(RotationOffset),
                Scale = new VectorData(Scale),
                ManualVisibility = ManualVisibility,
                CustomUrl = CustomUrl,
                ArName = ArName,
                TimeData = TimeTransforms?.Select(x => new ARObjectTimeTransformData
                        { Distance = x.Distance, Frame = x.Frame,
                        PositionOffset = new VectorData(x.PositionOffset),
                        RotationOffset = new VectorData(x.RotationOffset),
                        Scale = new VectorData(x.Scale)})
                    .OrderBy(x => x.Frame)
                    .ToArray()
            };
            return result;
        }
    }

    /// <summary>
    /// Serializable form of an ARObject's state, using VectorData in place of Unity vectors and the
    /// object type stored as its int value.
    /// </summary>
    [Serializable]
    public class ARObjectData
    {
        /// <summary>
        /// OptionalField lets serialized data that lacks Hash still deserialize, leaving the field
        /// null.
        /// </summary>
        [System.Runtime.Serialization.OptionalField]
        public string Hash;
        public int ObjectTypeId;
        public float Distance;
        public VectorData PositionOffset;
        public VectorData RotationOffset;
        public VectorData Scale;
        public float ManualVisibility;
        public ARObjectTimeTransformData[] TimeData;
        public string CustomUrl;
        public string ArName;
    }

    /// <summary>
    /// One animation keyframe in runtime form, keyed by video frame. UpdateByTimeDefinitions steps
    /// through the array in order and expects ascending frames.
    /// </summary>
    public class ARObjectTimeTransform
    {
        public int Frame;
        public float Distance;
        public Vector3 PositionOffset;
        public Vector3 RotationOffset;
        public Vector3 Scale;
    }

    /// <summary>
    /// Serializable counterpart of ARObjectTimeTransform, written by ToObjectData.
    /// </summary>
    [Serializable]
    public class ARObjectTimeTransformData
    {
        public int Frame;
        public float Distance;
        public VectorData PositionOffset;
        public VectorData RotationOffset;
        public VectorData Scale;
    }
}
