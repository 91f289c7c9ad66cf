using System;

namespace PeldaRia.Utils.Units
{
    /// <summary>
    /// A range kept in a metric unit that can also be read in its English unit, e.g. a weight
    /// range of 20 - 150 kg reads as 44.1 - 330.7 lb with one decimal place.
    /// </summary>
    public class DoubleMinMaxDefault : MinMaxDefault<double>
    {
        private readonly Func<double, Unit, Unit, double> converter;
        private readonly Unit metricUnit;
        private readonly Unit englishUnit;
        private readonly int decimalPlaces;

        /// <param name="min">Minimum in the metric unit</param>
        /// <param name="max">Maximum in the metric unit</param>
        /// <param name="defaultValue">Default in the metric unit</param>
        /// <param name="converter">Converter of the quantity, e.g. UnitConverter.ConvertMass</param>
        /// <param name="metricUnit">Unit of min, max and default</param>
        /// <param name="englishUnit">Unit of the English unit system</param>
        /// <param name="decimalPlaces">Decimal places the converted bounds are rounded to</param>
        public DoubleMinMaxDefault(double min, double max, double defaultValue,
            Func<double, Unit, Unit, double> converter, Unit metricUnit, Unit englishUnit, int decimalPlaces = 0)
            : base(min, max, defaultValue)
        {
            this.converter = converter;
            this.metricUnit = metricUnit;
            this.englishUnit = englishUnit;
            this.decimalPlaces = decimalPlaces;
        }

        public double GetMin(UnitSystem unitSystem)
        {
            return InUnitSystem(Min, unitSystem);
        }

        public double GetMax(UnitSystem unitSystem)
        {
            return InUnitSystem(Max, unitSystem);
        }

        private double InUnitSystem(double value, UnitSystem unitSystem)
        {
            if (unitSystem != UnitSystem.English)
            {
                return value;
            }

            return Math.Round(converter(value, metricUnit, englishUnit), decimalPlaces, MidpointRounding.AwayFromZero);
        }
    }
}
