namespace Sydenor.Backend.Device.Ant.Extensions
{
    /// <summary>
    /// ANT+ manufacturer ids (the FIT manufacturer list); the names follow that list.
    /// </summary>
    public enum ManufacturerId : ushort
    {
        garmin = 1,
        garmin_fr405_antfs = 2,
        saris = 9,
        dynastream = 15,
        wahoo_fitness = 32,
        xplova = 45,
        _4iiiis = 51,
        bkool = 67,
        stages_cycling = 69,
        wattbike = 73,
        elite = 86,
        tacx = 89,
        stryd = 95,
        kinetic = 121,
        polar_electro = 123,
        versa_design = 130,
        development = 255,
        jetblack = 293,
        lorvavo = 330
    }
}
