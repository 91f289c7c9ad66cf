using System.Collections.Generic;

namespace PeldaRia.Utils
{
    /// <summary>
    /// Average of the last Size pushed values.
    /// </summary>
    public class RollingMovingAverage
    {
        private readonly Queue<double> buffer;
        private double sum;

        public RollingMovingAverage(int size)
        {
            Size = size;
            buffer = new Queue<double>(size);
        }

        public int Size { get; }

        /// <summary>
        /// The values the average is taken over, oldest first; at most Size of them.
        /// </summary>
        public IReadOnlyCollection<double> Buffer => buffer;

        /// <summary>
        /// The average of Buffer; 0 while it is empty.
        /// </summary>
        public double Value => buffer.Count == 0 ? 0 : sum / buffer.Count;

        /// <summary>
        /// Adds a value; once Size values are held, the oldest one drops out.
        /// </summary>
        public void Push(double value)
        {
            buffer.Enqueue(value);
            sum += value;
            if (buffer.Count > Size)
            {
                sum -= buffer.Dequeue();
            }
        }

        public void Clear()
        {
            buffer.Clear();
            sum = 0;
        }
    }
}
