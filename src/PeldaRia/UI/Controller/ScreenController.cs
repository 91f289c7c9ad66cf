namespace PeldaRia.UI.Controller
{
    /// <summary>
    /// The controller of a screen: a ViewController on the screen's own object. ScreensController
    /// tells it when its screen appears (OnAppear, pushed = true when the screen was just pushed,
    /// false when a screen above it closed), when it gets or loses the focus (OnFocus) and when it
    /// closes (OnClose, before the screen is destroyed).
    /// </summary>
    public class ScreenController : ViewController
    {
        /// <summary>
        /// The screens stack of the UI, found in Awake.
        /// </summary>
        public ScreensController ScreensController { get; private set; }

        /// <summary>
        /// True once Start has run; the stack tells a screen that it appeared only after that.
        /// </summary>
        public bool Started { get; private set; }

        public T GetScreen<T>() where T : UIScreen
        {
            return GetComponent<T>();
        }

        public virtual void OnAppear(bool pushed)
        {
        }

        public virtual void OnFocus(bool focused)
        {
        }

        public virtual void OnClose()
        {
        }

        protected override void Awake()
        {
            base.Awake();
            ScreensController = FindObjectOfType<ScreensController>();
        }

        protected override void Start()
        {
            base.Start();
            Started = true;
        }
    }
}
