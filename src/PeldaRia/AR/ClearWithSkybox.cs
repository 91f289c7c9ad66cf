using UnityEngine;

namespace PeldaRia.AR
{
    /// <summary>
    /// Sits on the panorama camera's object, whose camera clears nothing itself: the panorama
    /// background is RenderSettings.skybox, which ARObjectsController swaps to the panorama
    /// material and turns with its "_Matrix". Nothing is drawn in this build, so the component only
    /// marks the camera.
    /// </summary>
    public class ClearWithSkybox : MonoBehaviour
    {
    }
}
