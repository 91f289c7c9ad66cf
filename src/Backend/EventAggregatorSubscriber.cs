using System;
using Caliburn.Micro;

namespace Sydenor.Backend
{
    /// <summary>
    /// Subscribes to event messages from Caliburn whenever the dependency injection
    /// framework initializes this class.
    /// 
    /// This is a general class that a client implements a type of and is willing to recieve
    /// messages over Caliburn messenger. In the case of a class implementing the 
    /// IHandle interface, it will automatically subscribe the instance to 
    /// the messaging system. 
    /// 
    /// This class will automatically unsubscribe from the messaging system
    /// when the object is disposed.
    /// 
    /// This should not be used with MonoBehaviour
    /// classes because the lifecycle of our MonoBehaviour objects normally
    /// conflicts with the lifecycle of this class.
    /// </summary>
    /// <remarks>
    /// This class could cause serious issues due to a memory leak if subscribed
    /// on a class that manages a MonoBehaviour. This is because the lifecycle of
    /// the MonoBehaviour is managed by unity and does not follow the dependency 
    /// injection framework, hence the disposer will not automatically
    /// be called like with our plain C# class instances.
    /// 
    /// This class should be used for either view models or services that may be 
    /// interested in events.
    /// Use this class as a base and implement the view model normally.
    /// 
    /// You can also call Dispose() directly on this instance before allowing
    /// it to go out of scope.
    /// 
    /// </remarks>
    public abstract class EventAggregatorSubscriber : IDisposable
    {
        protected IEventAggregator messenger;

        public bool Disposed { get; private set; } = false;

        /// <summary>
        /// True only for IHandle implementers that are not yet disposed. Other subclasses are never
        /// subscribed.
        /// </summary>
        internal bool SubscribedToMessenger => this is IHandle && !Disposed;

        /// <summary>
        /// Constructor of the event aggregator subscriber. This will automatically
        /// subsribe the event aggregator to listen to events from the messenger 
        /// and executed pushed to to its Handle method.
        /// </summary>
        /// <param name="messenger">
        /// Optional - The event aggregator that sends the event messages.
        /// If not provided, then this attempts to resolve it from the 
        /// DI framework.
        /// </param>
        /// <param name="subscribeBeginOnUIThread">
        /// Optional, defaults to TRUE. Determines whether this instance is
        /// subscribed with SubscribeBeginOnUIThread() or with Subscribe().
        /// </param>
        protected EventAggregatorSubscriber(
            IEventAggregator messenger = null, bool subscribeBeginOnUIThread = true)
        {
            this.messenger = messenger ?? IoC.Get<IEventAggregator>();

            // This runs in the base constructor, before the derived constructor body. Handle can
            // be reached before derived fields are set.
            if ( SubscribedToMessenger )
            {
                SubscribeEvents(subscribeBeginOnUIThread);
            }
        }

        /// <summary>
        /// disposing is false here, so the messenger is left alone and only DoDisposeUnmanaged
        /// runs.
        /// </summary>
        ~EventAggregatorSubscriber()
        {
            Dispose(false);
        }
        
        /// <summary>
        /// Disposes outstanding resoruces in this instance.
        /// This will explicitly unsubscribe this instance from receiving
        /// any future messages from the Event messenger.
        /// </summary>
        public void Dispose()
        {
            Dispose( true );

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Removes this listener object to prevent further messages from being sent to it.
        /// </summary>
        private void Dispose( bool disposing )
        {
            // Repeat calls do nothing.
            if (Disposed)
            {
                return;
            }

            if (disposing)
            {
                // Runs before the unsubscribe, so messages can still arrive while managed
                // resources are released.
                DoDisposeManaged();

                messenger?.Unsubscribe( this );

                // After disposal messenger is null, so subclasses must not use it.
                messenger = null;
            }

            DoDisposeUnmanaged();

            // Set last. If an override throws, Disposed stays false and a later Dispose runs
            // again.
            Disposed = true;
        }

        protected virtual void DoDisposeManaged()
        {

        }

        protected virtual void DoDisposeUnmanaged()
        {

        }

        /// <summary>
        /// Subscribes this instance with the Caliburn messenger.
        /// </summary>
        private void SubscribeEvents(bool subscribeBeginOnUIThread)
        {
            if (subscribeBeginOnUIThread)
            {
                messenger.SubscribeBeginOnUIThread(this);
            }
            else
            {
                messenger.Subscribe(this);
            }
        }
    }
}
