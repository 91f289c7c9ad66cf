namespace Sydenor.Backend.Route
{
    public enum OperationFavouriteType
    {
        Add,
        Remove
    }
}
