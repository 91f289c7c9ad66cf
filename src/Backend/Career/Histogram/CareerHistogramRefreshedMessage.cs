namespace Sydenor.Backend.Career.Histogram
{
    /// <summary>
    /// Published after each refresh of the histogram; Histogram is null when the refresh failed.
    /// </summary>
    public class CareerHistogramRefreshedMessage
    {
        public CareerHistogramRefreshedMessage(CareerHistogramData histogram)
        {
            Histogram = histogram;
        }

        public CareerHistogramData Histogram { get; }
    }
}
