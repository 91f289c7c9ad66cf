/*
 * Manipulation kinds, numbered 0 to 3 from DeleteItem to UpdateItem.
 */
namespace Sydenor.Backend.Cache.Model
{
    internal enum CacheManipulationType
    {
        DeleteItem,
        CleanUnused,
        CheckAndClearOverSize,
        UpdateItem
    }
}
