using fastJSON;

namespace PeldaRia.Configurations
{
    /// <summary>
    /// The global fastJSON settings of the app: dates in UTC with milliseconds, null values kept.
    /// </summary>
    public static class fastJSONConfigurer
    {
        public static void Configure()
        {
            JSON.Parameters.UseUTCDateTime = true;
            JSON.Parameters.DateTimeMilliseconds = true;
            JSON.Parameters.SerializeNullValues = true;
        }
    }
}
