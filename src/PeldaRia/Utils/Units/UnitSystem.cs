namespace PeldaRia.Utils.Units
{
    /// <summary>
    /// The user's preferred units: Metric (km, m, kg, cm) or English (mi, ft, lb, in).
    /// </summary>
    public enum UnitSystem
    {
        Metric,
        English
    }
}
