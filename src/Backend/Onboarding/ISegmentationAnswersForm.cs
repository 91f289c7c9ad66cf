/*
 * An answered form exposes its Version number and its payload as a plain object.
 */
namespace Sydenor.Backend.Onboarding
{
    public interface ISegmentationAnswersForm
    {
        int Version { get; }
        object GetData();
    }
}
