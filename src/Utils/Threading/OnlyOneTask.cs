using System;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Utils.Threading
{
    /// <summary>
    /// Enforces that only one task with the given Task Factory can run at once.
    /// T is the return value of the task factory function.
    /// If a task is already running when request is made, the 
    /// running task is returned to the caller.
    /// 
    /// An example of this is where multiple callers could call an asynchronous method to 
    /// download a large file. Only one request to download the resource will 
    /// occur at once. If another call is made while a request is already running, 
    /// it is returned to the caller. This lets several callers 
    /// wait for the same task to do one download instead of downloading several 
    /// times.
    /// </summary>
    /// <typeparam name="T">The result type of the given threading task.</typeparam>
    public class OnlyOneTask<T>
    {
        private readonly Func<CancellationToken, Task<T>> taskFunc;

        private Task<T> task;

        private readonly object taskLock = new object();

        /// <summary>
        /// Creates a new instance of the OnlyOne threading construct.
        /// </summary>
        /// <param name="taskFunc">Factory function used to create the given task.</param>
        public OnlyOneTask( Func<Task<T>> taskFunc )
        {
            if ( taskFunc == null )
            {
                throw new ArgumentNullException( "taskFunc" );
            }

            // The token-less factory is wrapped so that both constructors share one field. The
            // token passed to GetOrInvokeAsync never reaches such a factory.
            this.taskFunc = token => taskFunc();
        }

        /// <summary>
        /// Creates a new instance of the OnlyOne threading construct.
        /// </summary>
        /// <param name="taskFunc">Factory function used to create the given task</param>
        public OnlyOneTask( Func<CancellationToken, Task<T>> taskFunc )
        {
            if ( taskFunc == null )
            {
                throw new ArgumentNullException( "taskFunc" );
            }

            this.taskFunc = taskFunc;
        }

        public Task<T> GetOrInvokeAsync()
        {
            return GetOrInvokeAsync(CancellationToken.None);
        }

        /// <summary>
        /// Returns at once when no task is running. If the running task faults, the await rethrows
        /// its exception.
        /// </summary>
        public async Task AwaitIfRunningAsync()
        {
            var task = Get();
            
            if ( task != null )
            {
                await task;
            }
        }

        /// <summary>
        /// Only the first caller's token reaches the factory. Later callers get the running task
        /// back, and cancelling their own token does not cancel it.
        /// </summary>
        public Task<T> GetOrInvokeAsync(CancellationToken ct)
        {
            lock ( taskLock )
            {
                if ( task != null )
                {
                    return task;
                }

                // If the factory throws, the exception reaches the caller and the field stays
                // null, so the next call tries again.
                task = taskFunc( ct );

                // In order to properly remove our task later, we map an
                // async continuation to always clean up after this task.
                task.ContinueWith(TaskFinished, CancellationToken.None);

                return task;
            }
        }

        public Task<T> Get()
        {
            lock ( taskLock )
            {
                return task;
            }
        }

        /// <summary>
        /// Clears the running task once it has finished.
        /// </summary>
        private void TaskFinished( Task<T> t )
        {
            // Runs whether the task succeeded, faulted or was cancelled, so the next request
            // always starts a fresh task.
            lock ( taskLock )
            {
                task = null;
            }
        }
    }
}
