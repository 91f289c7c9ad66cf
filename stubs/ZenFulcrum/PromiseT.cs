// Stand-in for the ZenFulcrum embedded browser's Promise: pending until resolved or rejected; handlers added after that run at once.
// A failure that reaches Done without a handler is logged, as the browser does.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser
{
    public class Promise<PromisedT> : IPromise<PromisedT>
    {
        private readonly List<Action> waiting = new List<Action>();

        private bool settled;

        private PromisedT value;

        private Exception error;

        public void Resolve(PromisedT resolvedValue)
        {
            Settle(resolvedValue, null);
        }

        public void Reject(Exception exception)
        {
            Settle(default(PromisedT), exception ?? new Exception("Rejected"));
        }

        public IPromise<PromisedT> Then(Action<PromisedT> onResolved)
        {
            return Chain(onResolved, null, true);
        }

        public IPromise<PromisedT> Catch(Action<Exception> onRejected)
        {
            return Chain(null, onRejected, false);
        }

        public void Done()
        {
            Done(null, null);
        }

        public void Done(Action<PromisedT> onResolved, Action<Exception> onRejected)
        {
            When(() =>
            {
                if (error == null)
                {
                    onResolved?.Invoke(value);
                }
                else if (onRejected != null)
                {
                    onRejected(error);
                }
                else
                {
                    Debug.LogException(error);
                }
            });
        }

        public CustomYieldInstruction ToWaitFor(bool abortOnFail)
        {
            return new WaitForPromise(this, abortOnFail);
        }

        // A handler's own exception rejects the promise it returns; a failure passes on past Then, a value past Catch.
        private IPromise<PromisedT> Chain(Action<PromisedT> onResolved, Action<Exception> onRejected, bool passValue)
        {
            var next = new Promise<PromisedT>();
            When(() =>
            {
                try
                {
                    if (error == null)
                    {
                        onResolved?.Invoke(value);
                        next.Resolve(value);
                    }
                    else if (onRejected != null)
                    {
                        onRejected(error);
                        next.Resolve(default(PromisedT));
                    }
                    else
                    {
                        next.Reject(error);
                    }
                }
                catch (Exception e)
                {
                    next.Reject(e);
                }
            });
            return next;
        }

        private void When(Action action)
        {
            if (settled)
            {
                action();
            }
            else
            {
                waiting.Add(action);
            }
        }

        /// <summary>
        /// A second Resolve or Reject throws InvalidOperationException here; the library's promise
        /// also refuses to settle twice, but throws its own exception type.
        /// </summary>
        private void Settle(PromisedT resolvedValue, Exception exception)
        {
            if (settled)
            {
                throw new InvalidOperationException("The promise is already settled.");
            }
            settled = true;
            value = resolvedValue;
            error = exception;
            foreach (Action action in waiting.ToArray())
            {
                action();
            }
            waiting.Clear();
        }

        private class WaitForPromise : CustomYieldInstruction
        {
            private readonly Promise<PromisedT> promise;

            private readonly bool abortOnFail;

            public WaitForPromise(Promise<PromisedT> promise, bool abortOnFail)
            {
                this.promise = promise;
                this.abortOnFail = abortOnFail;
            }

            public override bool keepWaiting
            {
                get
                {
                    if (promise.settled && abortOnFail && promise.error != null)
                    {
                        throw promise.error;
                    }
                    return !promise.settled;
                }
            }
        }
    }
}
