 /*
  * TimerCallbackMonitor variant that hands each callback to the UI thread through Caliburn's
  * Execute.OnUIThread.
  */
 using System.Threading;
 using Caliburn.Micro;

 namespace Sydenor.Backend.Utils.Threading
 {
  public class UITimerCallbackMonitor : TimerCallbackMonitor
  {
   public UITimerCallbackMonitor(TimerCallback callback) : base(callback)
   {
   }

   protected override void InvokeCallbackInternal(object state)
   {
    Execute.OnUIThread(() => { Callback(state); });
   }
  }
 }
