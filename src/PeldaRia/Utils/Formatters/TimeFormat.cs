namespace PeldaRia.Utils.Formatters
{
    /// <summary>
    /// Layouts of TimeFormatter, shown for 3725.4 s (1 h 2 min 5.4 s) and 330 s.
    /// </summary>
    public enum TimeFormat
    {
        /// <summary>"01:02:05", "00:05:30": two-digit hours, minutes and seconds.</summary>
        Style1,

        /// <summary>"1:02:05", "5:30": hours only from one hour on.</summary>
        Style3,

        /// <summary>Countdown: "1:02:05", "5:30".</summary>
        Style4,

        /// <summary>"01:02", "00:05": hours and minutes, e.g. a time of day.</summary>
        Style6,

        /// <summary>Signed gap: "+1:02:05", "+05:30", "-05:30".</summary>
        Style12,

        /// <summary>With tenths: "1:02:05.4", "5:30.0".</summary>
        Style13,

        /// <summary>"01:02:05", "00:05:30", and "2d 01:02:05" from one day on.</summary>
        Style14,

        /// <summary>"01:02:05", "05:30": two-digit minutes, hours only from one hour on.</summary>
        Style16,

        /// <summary>Whole seconds: "3725s", "330s".</summary>
        FORMAT_SECONDS
    }
}
