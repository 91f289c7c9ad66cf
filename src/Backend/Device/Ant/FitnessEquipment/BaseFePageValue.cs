/*
 * Base class for fitness-equipment page readers. The constructor takes the page number from the
 * first data byte. Subclasses call CheckPage before reading anything else, so a buffer handed to
 * the wrong reader fails with an ArgumentException. IsDataPage and IsManufacturerSpecificPage test
 * the page against the two numeric ranges defined below.
 */
using System;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    public abstract class BaseFePageValue : BaseAntPlusPageValue
    {
        private const byte FirstFeDataPage = 3;
        private const byte LastFeDataPage = 47;
        private const byte FirstManufacturerSpecificDataPage = 0xF0;
        private const byte LastManufacturerSpecificDataPage = 0xFF;

        protected BaseFePageValue(byte[] data) : base(AntDeviceType.FitnessEquipment, data)
        {
            Page = ParsePageType(data[0]);
        }

        /// <summary>
        /// Casts without validation, so any byte produces an FePage; a value with no matching case
        /// only fails later, at FePageFactory's default case.
        /// </summary>
        public static FePage ParsePageType(byte b) => (FePage) b;

        public FePage Page { get; }

        protected void CheckPage(FePage page)
        {
            if (Page != page)
            {
                throw new ArgumentException($"Mismatching page reader used, page: {Page}, should be: {page}");
            }
        }

        public bool IsDataPage() => ((int) Page).InBounds(FirstFeDataPage, LastFeDataPage);

        public bool IsManufacturerSpecificPage() => ((int) Page).InBounds(FirstManufacturerSpecificDataPage, LastManufacturerSpecificDataPage);

        public override CommandResponseCode ToDeviceCommandResponseCode() => CommandResponseCode.Success;
    }
}
