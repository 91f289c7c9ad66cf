namespace Sydenor.Backend.Feature
{
    /// <summary>
    /// Names as the feature service and the debug ini list them; a name that is not known parses
    /// as Unknown.
    /// </summary>
    public enum FeatureFlag
    {
        Unknown,
        BrazeIntegration,
        NewActivityUploadV2,
        SydenorVideoPlayerV2
    }
}
