/*
 * How a single test rider rides: constant, constant random, or attack.
 */
namespace Sydenor.Backend.Route.TestRider
{
    public enum TestRiderMode
    {
        Constant,
        ConstantRandom,
        Attack
    }
}
