namespace Sydenor.Backend.User.Settings
{
    public static class BikeTypeExtension
	{
		/// <summary>
		/// Bike weight (in kilograms) for time trial bike.
		/// </summary>
		public const double TimeTrialBikeWeight = 9.5;

		/// <summary>
		/// Bike weight (in kilograms) for road bike.
		/// </summary>
		public const double RoadBikeWeight = 7.5;

		/// <summary>
		/// Any byte other than Road or TimeTrial falls back to Road.
		/// </summary>
		public static BikeType SafeConvert(byte value)
		{
			return SafeConvert((BikeType) value);
		}

		public static BikeType SafeConvert(BikeType value)
		{
			switch (value)
			{
				case BikeType.Road:
				case BikeType.TimeTrial:
					return value;
				default:
					return BikeType.Road;
			}
		}

		/// <summary>
		/// Gets bike weight (in kilograms).
		/// </summary>
		public static double BikeWeight(this BikeType value)
		{
			switch (value)
			{
				case BikeType.TimeTrial:
					return TimeTrialBikeWeight;
				// Every type except TimeTrial gets the road bike weight of 7.5 kg.
				default:
					return RoadBikeWeight;
			}
		}

		public static string ConvertToString(this BikeType thiz)
		{
			switch (thiz)
			{
				case BikeType.Road:
					return "road";
				case BikeType.TimeTrial:
					return "timetrial";
				// ToBikeType reads "default" back as Road.
				default:
					return "default";
			}
		}

		public static BikeType ToBikeType(this string name)
		{
			// Matching is case-sensitive. Unknown names and null map to Road.
			switch (name)
			{
				case "road":
					return BikeType.Road;
				case "timetrial":
					return BikeType.TimeTrial;
				default:
					return BikeType.Road;
			}
		}
	}
}
