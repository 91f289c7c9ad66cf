namespace Sydenor.Backend.Activity
{
    /// <summary>
    /// A stored activity of either model: the older ActivityData or ActivityDataNew. Users tell
    /// them apart by type to hand each to its own manager.
    /// </summary>
    public interface IActivityData
    {
    }
}
