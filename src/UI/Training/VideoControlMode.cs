namespace Sydenor.UI.Training
{
    /// <summary>
    /// Camera of the route video: the front view, the 360° auto panorama or the rear view. Front is
    /// the default.
    /// </summary>
    public enum VideoControlMode
    {
        Front,
        AutoPanorama,
        Rear
    }
}
