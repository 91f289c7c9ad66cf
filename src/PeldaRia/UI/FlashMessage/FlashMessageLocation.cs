namespace PeldaRia.UI.FlashMessage
{
    /// <summary>
    /// The edge of the UI a flash message shows at; messages at one edge stack away from it.
    /// </summary>
    public enum FlashMessageLocation
    {
        Top,
        Bottom
    }
}
