/*
 * Recommendation sources, with Unknown as the zero default.
 */
namespace Sydenor.Backend.Route.Recommendation
{
    public enum RecommendationType
    {
        Unknown,
        Online,
        Friend,
        Featured,
        Challenge
    }
}
