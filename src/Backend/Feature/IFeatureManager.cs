/*
 * Declares the single query for whether a given FeatureFlag is enabled.
 */
namespace Sydenor.Backend.Feature
{
    public interface IFeatureManager
    {
        bool HasFlag(FeatureFlag flag);
    }
}
