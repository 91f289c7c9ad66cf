// Stand-in for the ZenFulcrum embedded browser's IPromise: a value (or failure) that arrives later, with handlers chained on it.
using System;
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser
{
    public interface IPromise<PromisedT>
    {
        IPromise<PromisedT> Then(Action<PromisedT> onResolved);

        IPromise<PromisedT> Catch(Action<Exception> onRejected);

        void Done();

        void Done(Action<PromisedT> onResolved, Action<Exception> onRejected);

        // A yield instruction that waits in a coroutine until the promise settles; abortOnFail throws its failure there.
        CustomYieldInstruction ToWaitFor(bool abortOnFail);
    }
}
