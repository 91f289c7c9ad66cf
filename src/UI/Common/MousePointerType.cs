namespace Sydenor.UI.Common
{
    /// <summary>
    /// Mouse pointers; the value is the index into MouseOverPointer's pointer list.
    /// </summary>
    public enum MousePointerType
    {
        Default = 0,
        Hand = 1,
        Sanduhr = 2
    }
}
