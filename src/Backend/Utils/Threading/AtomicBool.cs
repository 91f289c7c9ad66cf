/*
 * Thread-safe boolean stored as an int so that Interlocked can read and swap it, and GetAndSet
 * returns the previous value. Because it is a struct, each copy has its own state, so it works
 * only as a field used in place.
 */
using System.Threading;

 namespace Sydenor.Backend.Utils.Threading
 {
 	public struct AtomicBool
 	{
 		private const int FALSE = 0;
 		private const int TRUE = 1;
 		private int _value;
 	
 		public AtomicBool(bool initialValue = default(bool))
 		{
 			_value = BoolToInt(initialValue);
 		}
 	
 		public bool Value {
 			get { return IntToBool(InterlockedHelper.Read(ref _value)); }
 			set { GetAndSet(value); }
 		}
 	
 		public bool GetAndSet(bool value)
 		{
 			return IntToBool(Interlocked.Exchange(ref _value, BoolToInt(value)));
 		}
 	
 		private static int BoolToInt(bool value)
 		{
 			return value ? TRUE : FALSE;
 		}
 	
 		private static bool IntToBool(int value)
 		{
 			return value == TRUE;
 		}
 	}
 }
