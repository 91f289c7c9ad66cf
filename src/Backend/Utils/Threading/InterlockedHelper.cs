/*
 * Gives atomic reads: CompareExchange with equal comparand and replacement never changes the
 * location but returns its current value.
 */
using System.Threading;

 namespace Sydenor.Backend.Utils.Threading
 {
	public static class InterlockedHelper
 	{
		public static int Read(ref int location)
		{
			return Interlocked.CompareExchange(ref location, 0, 0);
		}

		/// <summary>
		/// Get reference location
		/// </summary>
		public static T Read<T>(ref T location) where T : class
		{
			return Interlocked.CompareExchange(ref location, null, null);
		}
 	}
 }
