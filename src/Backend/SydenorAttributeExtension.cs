/*
 * Values 1 through 100 are global; any other value, including 0 and negatives, is local-only.
 */
namespace Sydenor.Backend
{
    public static class SydenorAttributeExtension
    {
        private const int MinGlobalsAttribute = 1;
        private const int MaxGlobalAttribute = 100;

        public static bool IsLocalOnly(this SydenorAttribute thiz) =>
            (int) thiz < MinGlobalsAttribute || (int) thiz > MaxGlobalAttribute;
    }
}
