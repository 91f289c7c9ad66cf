// Stand-in for the Recombee client's Region: the data centre that a client talks to.
namespace Recombee.ApiClient.Util
{
    public enum Region
    {
        EuWest
    }
}
