namespace Sydenor.UI.Training
{
    /// <summary>
    /// What the training screen shows full-size: the route video or the map.
    /// </summary>
    public enum TrainingViewMode
    {
        Video,
        Map
    }
}
