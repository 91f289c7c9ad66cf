/*
 * Base for bike power pages: it reads byte 0 as the page number, lets subclasses assert that they
 * were handed the right page, and reports every parsed page as a successful command response.
 */
using Sydenor.Backend.Device.Commands;
using System;

namespace Sydenor.Backend.Device.Ant.BikePower
{
    public abstract class BaseBikePowerPageValue : BaseAntPlusPageValue
    {
        protected BaseBikePowerPageValue(byte[] data) : base(AntDeviceType.BikePower, data)
        {
            // The cast does not validate, so an unknown byte gives an undefined enum value rather
            // than an error.
            Page = ParsePageType(data[0]);
        }

        public static BikePowerPage ParsePageType(byte b)
        {
            return (BikePowerPage)b;
        }

        public BikePowerPage Page { get; }

        protected void CheckPage(BikePowerPage page)
        {
            // Subclass constructors call this to refuse bytes meant for another reader, and the
            // exception message carries both page values.
            if (Page != page)
            {
                throw new ArgumentException($"Mismatching page reader used, page: {Page}, should be: {page}");
            }
        }

        public override CommandResponseCode ToDeviceCommandResponseCode()
        {
            return CommandResponseCode.Success;
        }
    }
}
