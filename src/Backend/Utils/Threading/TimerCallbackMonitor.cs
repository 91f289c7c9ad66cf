 /*
  * Wraps a TimerCallback so that a tick arriving while the previous one still runs is skipped
  * instead of running in parallel, using Monitor.TryEnter on this instance; the implicit
  * conversion lets it be passed wherever a TimerCallback is expected.
  */
 using System;
 using System.Threading;
 using Caliburn.Micro;

 namespace Sydenor.Backend.Utils.Threading
 {
  public class TimerCallbackMonitor
  {
   protected TimerCallback Callback { get; }

   public TimerCallbackMonitor(TimerCallback callback)
   {
    Callback = callback ?? throw new ArgumentNullException(nameof(callback), "Callback can not be null");
   }

   public void Invoke(object state)
   {
    if (!Monitor.TryEnter(this))
    {
     return;
    }

    try
    {
     InvokeCallbackInternal(state);
    }
    finally
    {
     Monitor.Exit(this);
    }
   }

   protected virtual void InvokeCallbackInternal(object state)
   {
    Callback(state);
   }

   public static implicit operator TimerCallback(TimerCallbackMonitor m) => m.Invoke;
  }
 }
