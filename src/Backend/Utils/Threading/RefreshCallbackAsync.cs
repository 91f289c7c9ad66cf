 /*
  * Runs an async callback with at most one run active at a time; calls that arrive meanwhile
  * return at once but make the active run call the callback again.
  */
 using System;
 using System.Threading;
 using System.Threading.Tasks;
 using Caliburn.Micro;

 namespace Sydenor.Backend.Utils.Threading
 {
  public class RefreshCallbackAsync
  {
   private readonly Func<Task> callback;
   private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1);

   private AtomicBool called;

   public RefreshCallbackAsync(Func<Task> callback)
   {
    this.callback = callback;
   }
   
   public async Task Invoke()
   {
    called.Value = false;

    if (!await semaphore.WaitAsync(0))
    {
     return;
    }

    try
    {
     // A call that arrives during a run resets called to false, so this loop repeats until a pass
     // finishes with no new call.
     while (!called.GetAndSet(true))
     {
      await callback.Invoke();
     }
    }
    finally
    {
     semaphore.Release();
    }
   }

   public static implicit operator Func<Task>(RefreshCallbackAsync c) => c.Invoke;
  }
 }
