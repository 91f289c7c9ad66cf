using System;

namespace Sydenor.Backend.Event
{
	/// <summary>
	/// Message sent when server time synchronized.
	/// </summary>
	public class ServerTimeSynchronizedMessage
	{
		/// <summary>
		/// Gets the offset of server synchronized time.
		/// </summary>
		/// <value>The offset.</value>
		public TimeSpan Offset { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServerTimeSynchronizedMessage" /> class.
		/// </summary>
		/// <param name="offset">Offset.</param>
		public ServerTimeSynchronizedMessage(TimeSpan offset)
		{
			// Same offset that EventManager adds to elapsed clock time in ServerTimeUtc.
			this.Offset = offset;		
		}
	}
}
