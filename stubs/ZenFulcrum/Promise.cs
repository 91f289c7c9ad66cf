// Stand-in for the ZenFulcrum embedded browser's non-generic Promise: one that settles with no value.
namespace ZenFulcrum.EmbeddedBrowser
{
    public class Promise : Promise<object>
    {
    }
}
