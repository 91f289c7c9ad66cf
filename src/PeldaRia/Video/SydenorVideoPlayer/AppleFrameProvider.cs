using UnityEngine;

namespace PeldaRia.Video.SydenorVideoPlayer
{
    /// <summary>
    /// The frame provider of SydenorVideoPlayer, added beside it on the player's object.
    /// </summary>
    public class AppleFrameProvider : MonoBehaviour, IFrameProvider
    {
        public bool Debug { get; set; }
    }
}
