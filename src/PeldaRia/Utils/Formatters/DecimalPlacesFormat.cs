namespace PeldaRia.Utils.Formatters
{
    /// <summary>
    /// Fixed always prints the decimal places (75.0); Floating drops trailing zeros (75, 75.5).
    /// </summary>
    public enum DecimalPlacesFormat
    {
        Fixed,
        Floating
    }
}
