namespace Sydenor.Backend.Career.CareerInfo
{
    /// <summary>
    /// Published after each refresh of the career info; careerInfo is null when the refresh
    /// failed.
    /// </summary>
    public class CareerInfoRefreshedMessage
    {
        public readonly CareerInfoData careerInfo;

        public CareerInfoRefreshedMessage(CareerInfoData careerInfo)
        {
            this.careerInfo = careerInfo;
        }
    }
}
