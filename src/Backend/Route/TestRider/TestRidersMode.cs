/*
 * Placement patterns for a set of test riders, including two split and two merge variants.
 */
namespace Sydenor.Backend.Route.TestRider
{
    public enum TestRidersMode
    {
        OnTheStart,
        UniformDistribution,
        RandomDistribution,
        StartSort,
        GroupSplit1,
        GroupSplit2,
        GroupMerge1,
        GroupMerge2
    }
}
