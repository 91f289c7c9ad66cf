using System.Threading.Tasks;

namespace Sydenor.Backend.Utils.Threading
{
	/// <summary>
	/// The async analog to a ManualResetEvent.
	/// https://stackoverflow.com/questions/23365593/is-there-an-asyncmanualresetevent
	///
	/// AsyncManualResetEvent: Any number of waiters can be released when the event is signaled. When the event is unsignaled, waiters will queue until the event becomes signaled.
	/// AsyncAutoResetEvent: Releases a single waiter when the event is signaled. Once the waiter has been released, the event automatically becomes unsignaled.
	/// </summary>
	public class AsyncManualResetEvent
  {
    private readonly object _mutex;
    /// <summary>
    /// Replaced on Reset, so waiters hold the old task and are released by Set on that instance
    /// only.
    /// </summary>
    private TaskCompletionSource<object> _tcs;

    public bool IsSet
    {
      get
      {
        lock (_mutex)
          return _tcs.Task.IsCompleted;
      }
    }
		
    public AsyncManualResetEvent(bool set)
    {
      _mutex = new object();
      _tcs = new TaskCompletionSource<object>();
      if (set)
        _tcs.TrySetResult(null);
    }
		
		public AsyncManualResetEvent() : this(false)
		{
		}

    public Task WaitAsync()
    {
	    // Returns the task under the lock so a concurrent Reset cannot swap it mid-read.
	    lock (_mutex)
		    return _tcs.Task;
    }

    public void Set()
    {
      lock (_mutex)
        _tcs.TrySetResult(null);
    }

    public void Reset()
    {
      // Only swaps a completed source; resetting an unset event keeps its current waiters.
      lock (_mutex)
        if (_tcs.Task.IsCompleted)
          _tcs = new TaskCompletionSource<object>();
    }

    /// <summary>
    /// If event is set returns true and immediately resets
    /// </summary>
    public bool CheckAndReset()
    {
	    lock (_mutex)
	    {
		    if (!_tcs.Task.IsCompleted)
		    {
			    return false;
		    }

			// Check and reset are one atomic step, so only one caller sees true per Set.
			_tcs = new TaskCompletionSource<object>();
	    }
      return true;
    }
  }
}
