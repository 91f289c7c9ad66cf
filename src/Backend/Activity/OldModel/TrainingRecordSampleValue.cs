/*
 * Holds one sample value and its position, written as the val and ord attributes of an sval
 * element.
 */
using System;
using System.Xml.Serialization;

namespace Sydenor.Backend.Activity.OldModel
{
    [XmlType("sval")]
    public class TrainingRecordSampleValue
    {
        private int order;
        /// <summary>
        /// NaN marks a value never set, so an element without val reads back as NaN rather than 0.
        /// </summary>
        private double recValue = Double.NaN;

        public TrainingRecordSampleValue() { }

        public TrainingRecordSampleValue(double recValue)
        {
            this.recValue = recValue;
        }

        [XmlAttribute("ord")]
        public int SampleOrder
        {
            get { return this.order; }
            set { this.order = value; }
        }

        [XmlAttribute("val")]
        public double RecordValue
        {
            get { return this.recValue; }
            set { this.recValue = value; }
        }
    }
}
