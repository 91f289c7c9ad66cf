namespace Sydenor.UI.Factories
{
    /// <summary>
    /// The spacings the layouts share.
    /// </summary>
    public static class MarginFactory
    {
        public const int Margin8 = 8;

        public const int Margin64 = 64;
    }
}
