namespace Sydenor.Backend.Device.Ant.Elite
{
    /// <summary>
    /// Model numbers that Elite devices report in their product pages.
    /// </summary>
    public enum ModelNumber : ushort
    {
        Bug = 0,
        RealAxiomBPlus = 1,
        RealTourBPlus = 2,
        RealEmotionBPlus = 3,
        RealTurboMuinBPlus = 4,
        Drivo = 5,
        Rampa = 6,
        Direto = 7,
        Zumo = 8,
        Nero = 9,
        FUORIPISTA = 10,
        DIRETO_X = 11,
        SUITO = 12,
        TUO = 13,
        DIRETO_XR = 14,
        Justo = 15
    }
}
