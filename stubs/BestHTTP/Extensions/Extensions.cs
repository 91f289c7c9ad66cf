// Stand-in for BestHTTP's extension helpers: the callers import the namespace but call none of its helpers.
namespace BestHTTP.Extensions
{
    public static class Extensions
    {
    }
}
