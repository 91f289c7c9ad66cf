using System;

namespace PeldaRia.Utils.Units
{
    /// <summary>
    /// An inclusive range with a default value, e.g. the allowed FTP of a user.
    /// </summary>
    public class MinMaxDefault<T> where T : IComparable<T>
    {
        public MinMaxDefault(T min, T max, T defaultValue)
        {
            Min = min;
            Max = max;
            Default = defaultValue;
        }

        public T Min { get; }

        public T Max { get; }

        public T Default { get; }

        public bool IsValid(T value)
        {
            return value.CompareTo(Min) >= 0 && value.CompareTo(Max) <= 0;
        }

        public T GetValidOrDefault(T value)
        {
            return IsValid(value) ? value : Default;
        }
    }
}
