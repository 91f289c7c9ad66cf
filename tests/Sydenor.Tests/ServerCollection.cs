using Xunit;

namespace Sydenor.Tests
{
    /// <summary>
    /// The tests that use the servers' stand-in or AppConfig; they run one after another.
    /// </summary>
    [CollectionDefinition(Name)]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
        public const string Name = "Servers' stand-in";
    }
}
