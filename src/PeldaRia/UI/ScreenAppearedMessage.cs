namespace PeldaRia.UI
{
    /// <summary>
    /// Published when a screen comes on top of the screens stack and appears: Pushed is true when
    /// it was just pushed, false when the screens above it closed.
    /// </summary>
    public class ScreenAppearedMessage
    {
        public UIScreen Screen { get; private set; }

        public bool Pushed { get; private set; }

        public ScreenAppearedMessage(UIScreen screen, bool pushed)
        {
            Screen = screen;
            Pushed = pushed;
        }
    }
}
