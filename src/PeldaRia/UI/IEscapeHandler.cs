namespace PeldaRia.UI
{
    /// <summary>
    /// A view that takes the Escape (back) key before the screen does: while BlockEscape is true,
    /// Escape goes to OnEscape and closes nothing else.
    /// </summary>
    public interface IEscapeHandler
    {
        bool BlockEscape { get; }

        void OnEscape();
    }
}
