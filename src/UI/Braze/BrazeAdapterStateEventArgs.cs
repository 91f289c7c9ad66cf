/*
 * Carries an adapter's new state to StateChanged handlers; the value is fixed at construction.
 */
using System;

namespace Sydenor.UI.Braze
{
	public class BrazeAdapterStateEventArgs : EventArgs
	{
		public BrazeAdapterState State { get; }

		public BrazeAdapterStateEventArgs(BrazeAdapterState state)
		{
			State = state;
		}
	}
}
