// ReSharper disable once CheckNamespace
namespace PeldaRia.Scripts.Logging
{
    /// <summary>
    /// Priorities of the Android log, with the values that Android gives them.
    /// </summary>
    public enum AndroidLogPriority
    {
        VERBOSE = 2,
        DEBUG = 3,
        INFO = 4,
        WARN = 5,
        ERROR = 6
    }
}
