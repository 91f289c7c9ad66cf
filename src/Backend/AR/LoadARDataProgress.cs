/*
 * Names the AR data loading stages, numbered from zero in declared order.
 */
namespace Sydenor.Backend.AR
{
    public enum LoadARDataProgress
    {
        LoadingARFile = 0,
        LoadingPanoramas,
        LoadingModels
    }
}
