/*
 * Turns ANT manufacturer and model identification fields into display strings. Page values are
 * copied into a ModelIdentification, so each lookup has a single implementation. Model dispatches
 * on the manufacturer to per-vendor Identification classes and falls back to the raw model number.
 * HwRevision defers to Wattbike or prints the raw revision, and Manufacturer maps the id to a
 * name. Unknown values are reported as warnings through loggers keyed with OncePerApp.
 */
using AiUnity.NLog.Core;
using Sydenor.Backend.Device.Ant.Iiii;
using Sydenor.Backend.Device.Ant.StagesCycling;
using Sydenor.Backend.Device.Ant.Tacx;
using Sydenor.Backend.Device.Ant.Wahoo;
using Sydenor.Backend.Device.Ant.Wattbike;
using Sydenor.Backend.Device.Ant.Xplova;
using Sydenor.Backend.Device.Ant.Zycle;
using Sydenor.Backend.Logging;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.Extensions
{
  public static class ManufacturerIdentificationExtension
  {
    private static readonly NLogger log = SydenorLogger.GetLogger();

    /// <summary>
    /// Gets the manufacturer string of the ManufacturerId instance
    /// </summary>
    public static string ManufacturerToString(this ManufacturerId id)
    {
      // Known ids map to fixed display names; versa_design is shown as Zycle.
      switch (id)
      {
        case ManufacturerId.dynastream:
          return "Dynastream";
        case ManufacturerId.garmin:
          return "Garmin";
        case ManufacturerId.garmin_fr405_antfs:
          return "Garmin ANTFS";
        case ManufacturerId._4iiiis:
          return "4iiii";
        case ManufacturerId.bkool:
          return "BKOOL";
        case ManufacturerId.stages_cycling:
          return "Stages Cycling";
        case ManufacturerId.wattbike:
          return "Wattbike";
        case ManufacturerId.elite:
          return "Elite";
        case ManufacturerId.saris:
          return "Saris";
        case ManufacturerId.tacx:
          return "Tacx";
        case ManufacturerId.stryd:
          return "Stryd";
        case ManufacturerId.lorvavo:
          return "Lorvavo";
        case ManufacturerId.kinetic:
          return "Kinetic";
        case ManufacturerId.polar_electro:
          return "Polar Electro";
        case ManufacturerId.versa_design:
          return "Zycle";
        case ManufacturerId.xplova:
          return "Xplova";
        case ManufacturerId.development:
          return "DEVELOPMENT";
        case ManufacturerId.jetblack:
          return "JetBlack";
        case ManufacturerId.wahoo_fitness:
          return "Wahoo Fitness";
      }

      // For an id without a case, a declared enum member returns its enum name and anything else
      // returns an empty string; both paths warn through OncePerApp keyed on the id.
      if (EnumUtils<ManufacturerId>.IsDefined(id))
      {
        log.OncePerApp(id)?.Warn($"Missing {nameof(ManufacturerId)} string for {id}");
        return $"{id}";
      }

      log.OncePerApp(id)?.Warn($"Missing {nameof(ManufacturerId)} item and string for {id}");
      return "";
    }

    public static string Manufacturer(this ModelIdentification value)
    {
      // A bkool id whose model number is a defined Zycle model is reported under versa_design,
      // which displays as Zycle.
      if (value.RawManufacturerId == ManufacturerId.bkool && EnumUtils<Zycle.ModelNumber>.IsDefined(value.RawModelNumber))
      {
        return ManufacturerToString(ManufacturerId.versa_design);
      }

      return ManufacturerToString(value.RawManufacturerId);
    }

    public static string Manufacturer(this ManufacturerIdentificationPageValue value)
    {
      // Copies the three raw fields so that the ModelIdentification overload does the work.
      return new ModelIdentification
      {
        RawManufacturerId = value.RawManufacturerId,
        RawModelNumber = value.RawModelNumber,
        RawHwRevision = value.RawHwRevision
      }.Manufacturer();
    }

    public static string HwRevision(this ManufacturerIdentificationPageValue value)
    {
      return new ModelIdentification
      {
        RawManufacturerId = value.RawManufacturerId,
        RawModelNumber = value.RawModelNumber,
        RawHwRevision = value.RawHwRevision
      }.HwRevision();
    }

    public static string HwRevision(this ModelIdentification value)
    {
      // Wattbike revisions come from the Wattbike Identification class; every other manufacturer
      // gets the raw revision as text, and an undefined manufacturer id is also logged.
      if (value.RawManufacturerId == ManufacturerId.wattbike)
      {
        return Wattbike.Identification.HwRevision(value);
      }

      if (!EnumUtils<ManufacturerId>.IsDefined(value.RawManufacturerId))
      {
        LogOnceUnknown(value, "UnknownHwRevision");
      }

      return value.RawHwRevision.ToString();
    }

    public static string Model(this ManufacturerIdentificationPageValue value)
    {
      return new ModelIdentification
      {
        RawManufacturerId = value.RawManufacturerId,
        RawModelNumber = value.RawModelNumber,
        RawHwRevision = value.RawHwRevision
      }.Model();
    }

    public static string Model(this ModelIdentification value)
    {
      string result = null;

      // Manufacturers without a case, such as garmin, leave result null and reach the fallback
      // below.
      switch (value.RawManufacturerId)
      {
        case ManufacturerId.elite:
          result = Elite.Identification.Model(value);
          break;
        case ManufacturerId._4iiiis:
          result = Iiii.Identification.Model(value);
          break;
        // bkool and versa_design share the Zycle model lookup, matching how Manufacturer reports
        // bkool Zycle models.
        case ManufacturerId.bkool:
        case ManufacturerId.versa_design:
          result = Zycle.Identification.Model(value);
          break;
        case ManufacturerId.saris:
          result = Saris.Identification.Model(value);
          break;
        case ManufacturerId.wattbike:
          result = Wattbike.Identification.Model(value);
          break;
        case ManufacturerId.tacx:
          result = Tacx.Identification.Model(value);
          break;
        case ManufacturerId.wahoo_fitness:
          result = Wahoo.Identification.Model(value);
          break;
        case ManufacturerId.stages_cycling:
          result = StagesCycling.Identification.Model(value);
          break;
        case ManufacturerId.xplova:
          result = Xplova.Identification.Model(value);
          break;
      }

      if (result != null)
      {
        return result;
      }

      // Unrecognized models are logged and then shown as their raw model number.
      LogOnceUnknown(value, "UnknownModelNumber");
      return value.RawModelNumber.ToString();
    }

    /// <summary>
    /// The category text and the whole record together form the OncePerApp key, and the ?. skips
    /// the warning whenever OncePerApp returns null.
    /// </summary>
    public static void LogOnceUnknown(ModelIdentification value, string what)
    {
      log.OncePerApp(what, value)?.Warn(what + $" manufacturer: {value.RawManufacturerId.ManufacturerToString()}, " +
                                        $"model: {value.RawModelNumber}, hw revision: {value.RawHwRevision}");
    }
  }
}
