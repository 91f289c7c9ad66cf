namespace Sydenor.UI.Common
{
    /// <summary>
    /// Which riders a results list ranks; the value is the index of the filter dropdown.
    /// </summary>
    public enum GenderFilter
    {
        All = 0,
        Men = 1,
        Women = 2
    }
}
