/*
 * Dispatches a raw fitness-equipment page to its reader, chosen by the page number in byte 0.
 * Pages that have a reader here produce an instance, and the identification pages go to the shared
 * common-page factory. Recognized pages without a reader produce null, and an unlisted page number
 * throws. Callers must therefore handle both a null result and an exception.
 */
using System;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    public static class FePageFactory
    {
        public static BaseAntPlusPageValue ParsePage(byte[] data)
        {
            // The value is not masked, so the whole of byte 0 must match a case.
            var page = BaseFePageValue.ParsePageType(data[0]);
            switch (page)
            {
                case FePage.GeneralFeData0X10:
                    return new GeneralFeDataPageValue(data);
                
                case FePage.GeneralSettingsPage0X11:
                    return new GeneralSettingsFePageValue(data);

                // The general metabolic page is recognized but returns null, so it is neither an
                // error nor processed.
                case FePage.GeneralMetabolicPage0X12:
                    return null;

                // These equipment-specific pages also return null rather than throw, so receiving
                // them raises no exception.
                case FePage.SpecificTreadmillPage0X13:   
                case FePage.SpecificEllipticalPage0X14:
                case FePage.SpecificRowerPage0X16: 
                case FePage.SpecificClimberPage0X17:   
                case FePage.SpecificNordicSkierPage0X18:
                    return null;

                case FePage.LegacyStationaryBike0X15:
                    return new LegacyStationaryBikeFePageValue(data);

                case FePage.SpecificTrainerBikePage0X19:
                    return new BikeTrainerFePageValue(data);

                case FePage.SpecificTrainerTorque0X1A:
                    return new TrainerTorqueFePageValue(data);
                
                // The basic resistance, target power, wind and track control pages produce null
                // here. FeFactory builds the last three for sending, and their echoed values are
                // read through CommandStatusFePageValue instead.
                case FePage.BasicResistanceControlPage0X30:
                    return null;

                case FePage.TargetPowerControlPage0X31:
                    return null;

                case FePage.WindResistanceControlPage0X32:
                    return null;

                case FePage.TrackResistanceControlPage0X33:
                    return null;

                case FePage.FeCapabilitiesPage0X36:
                    return new FeCapabilitiesPageValue(data);

                case FePage.FeUserConfiguration0X37:
                    return null;

                case FePage.CommandStatusResponse0X47:
                    return new CommandStatusFePageValue(data);

                // Manufacturer and product identification use the common ANT+ layout, so parsing
                // is delegated with the device type attached.
                case FePage.ManufacturerIdentification0X50:
                case FePage.ProductInformation0X51:
                    return AntPlusPageFactory.ParseAntPlusCommonPage(AntDeviceType.FitnessEquipment, data);

                // Manufacturer-specific pages are accepted but not decoded.
                case FePage.ManufacturerSpecific0xF0:
                case FePage.ManufacturerSpecific0xF1:
                case FePage.ManufacturerSpecific0xF2:
                case FePage.ManufacturerSpecific0xF3:
                case FePage.ManufacturerSpecific0xF4:
                case FePage.ManufacturerSpecific0xF5:
                case FePage.ManufacturerSpecific0xF6:
                case FePage.ManufacturerSpecific0xF7:
                case FePage.ManufacturerSpecific0xF8:
                case FePage.ManufacturerSpecific0xF9:
                case FePage.ManufacturerSpecific0xFA:
                case FePage.ManufacturerSpecific0xFB:
                case FePage.ManufacturerSpecific0xFC:
                case FePage.ManufacturerSpecific0xFD:
                case FePage.ManufacturerSpecific0xFE:
                case FePage.ManufacturerSpecific0xFF:
                    return null;

                // Any other value, including numbers not defined in FePage, ends here.
                default:
                    throw new ArgumentException($"Unhandled {nameof(FePage)}: {page}");
            }
        }
    }
}
