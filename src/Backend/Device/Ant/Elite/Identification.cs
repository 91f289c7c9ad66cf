/*
 * Maps an identification record to a display name for an Elite trainer model. A record from
 * another manufacturer is logged as an error and gives null. A listed model number gives its fixed
 * name. The Bug value gives null, and so does any unlisted number, which is also reported through
 * the shared once-only unknown-model logger.
 */
using AiUnity.NLog.Core;
using Sydenor.Backend.Device.Ant.Extensions;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ant.Elite
{
  public static class Identification
  {
    private static readonly NLogger log = SydenorLogger.GetLogger();

    /// <summary>
    /// Retrieves the model string from the value container
    /// </summary>
    public static string Model(this ModelIdentification value)
    {
      if (value.RawManufacturerId != ManufacturerId.elite)
      {
        log.Error($"Bad {nameof(value.RawManufacturerId)}: {value.RawManufacturerId}");
        return null;
      }

      // RawModelNumber is cast to ModelNumber, and a number with no matching case falls through to
      // the unknown-model log below.
      switch ((ModelNumber)value.RawModelNumber)
      {
        case ModelNumber.Bug:
          return null;
        case ModelNumber.RealAxiomBPlus:
          return "RealAxiom B+";
        case ModelNumber.RealTourBPlus:
          return "RealTour B+";
        case ModelNumber.RealEmotionBPlus:
          return "RealEmotion B+";
        case ModelNumber.RealTurboMuinBPlus:
          return "RealTurboMuin B+";
        case ModelNumber.Drivo:
          return "Drivo / Drivo II";
        case ModelNumber.Rampa:
          return "Rampa";
        case ModelNumber.Direto:
          return "Direto";
        case ModelNumber.Zumo:
          return "Zumo";
        case ModelNumber.Nero:
          return "Nero";
        case ModelNumber.FUORIPISTA:
          return "FUORIPISTA";
        case ModelNumber.DIRETO_X:
          return "DIRETO X";
        case ModelNumber.SUITO:
          return "SUITO";
        case ModelNumber.TUO:
          return "TUO";
        case ModelNumber.DIRETO_XR:
          return "DIRETO XR";
        case ModelNumber.Justo:
          return "JUSTO";
      }

      // A null result makes the generic Model extension fall back to the raw model number as text.
      ManufacturerIdentificationExtension.LogOnceUnknown(value, "UnknownModelNumber");
      return null;
    }
  }
}
