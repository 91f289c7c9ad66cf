using System.Collections.Generic;

namespace Sydenor.UI.Braze.Data.CustomEvent
{
	/// <summary>
	/// A custom event logged to Braze under its FullName with its properties.
	/// </summary>
	public interface IBrazeCustomEvent
	{
		string FullName { get; }

		Dictionary<string, object> Properties { get; }
	}
}
