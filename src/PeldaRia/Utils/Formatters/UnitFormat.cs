namespace PeldaRia.Utils.Formatters
{
    /// <summary>
    /// Style1 is the value alone ("85"), Style2 the value with its unit ("85%").
    /// </summary>
    public enum UnitFormat
    {
        Style1,
        Style2
    }
}
