using Caliburn.Micro;
using PeldaRia.Configurations;

namespace PeldaRia.UI.Controller
{
    /// <summary>
    /// The base of the scripts that drive a view. In Awake it gets the event aggregator and
    /// subscribes itself (on the UI thread), so the IHandle messages a subclass declares reach it
    /// while it lives; OnDestroy unsubscribes it.
    /// </summary>
    public class ViewController : MonoBehaviourWithLog
    {
        private bool destroyed;

        protected IEventAggregator messenger;

        public IBuildConfig BuildConfig { get; private set; }

        /// <summary>
        /// True once the controller (or its object) is destroyed; async continuations check it
        /// before touching the view.
        /// </summary>
        public bool IsDestroyed => destroyed || this == null;

        protected virtual void Awake()
        {
            messenger = IoC.Get<IEventAggregator>();
            BuildConfig = IoC.Get<IBuildConfig>();
            messenger.SubscribeBeginOnUIThread(this);
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDestroy()
        {
            destroyed = true;
            messenger?.Unsubscribe(this);
        }
    }
}
