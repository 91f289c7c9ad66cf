// Part of the AiUnity stand-in: a PlatformEnumFlagWrapper seen without its enum type, so rules need no engine reference.
namespace AiUnity.Common.Types
{
    public interface IPlatformEnumFlagWrapper
    {
        bool Contains(string platformName);
    }
}
