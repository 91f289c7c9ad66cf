/*
 * Holds one time series for the XML record: its attribute, sampling interval and ordered values.
 * The attribute is written as an integer through AtributeID, and values get 1-based order numbers
 * through UpdateIndexes, which both FromActivityTimeseries and TrainingRecord.ToXmlStream call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Sydenor.Backend.Activity.OldModel
{
    public class TrainingRecordSample
    {
        List<TrainingRecordSampleValue> values;

        /// <summary>
        /// Defaults are 1000 for the interval and HeartRate for the attribute when nothing sets
        /// them.
        /// </summary>
        int samplingInterval = 1000;
        SydenorAttribute atribute = SydenorAttribute.HeartRate;

        public TrainingRecordSample()
        {
            this.values = new List<TrainingRecordSampleValue>();
        }

        public TrainingRecordSample(SydenorAttribute attribute)
            : this()
        {
            this.Atribute = attribute;
        }

        internal void UpdateIndexes()
        {
            // Order is 1-based; e.g. three values get ord 1, 2 and 3.
            for (int i = 0; i < this.values.Count; i++)
            {
                this.values[i].SampleOrder = i + 1;
            }
        }

        /// <summary>
        /// Ignored so the attribute is written once, as atrID.
        /// </summary>
        [XmlIgnore]
        public SydenorAttribute Atribute
        {
            get { return this.atribute; }
            set { this.atribute = value; }
        }


        /// <summary>
        /// The attribute is written as its integer value, so renumbering SydenorAttribute changes
        /// how stored files are read back.
        /// </summary>
        [XmlAttribute("atrID")]
        public int AtributeID
        {
            get { return (int)this.atribute; }
            set { this.atribute = (SydenorAttribute)value; }
        }

        [XmlElement("interval")]
        public int SamplingInterval
        {
            get { return this.samplingInterval; }
            set
            {
                // Zero resets to 1000 and negatives are made positive; e.g. -500 stores 500.
                if (value == 0)
                {
                    this.samplingInterval = 1000;
                    return;
                }

                this.samplingInterval = Math.Abs(value);
            }
        }

        [XmlArray("vals")]
        public List<TrainingRecordSampleValue> Values
        {
            get
            {
                return this.values;
            }
        }

        /// <summary>
        /// Null values give an empty sample; the interval stays at 1000.
        /// </summary>
        internal static TrainingRecordSample FromActivityTimeseries(SydenorAttribute attribute, IList<double> values)
        {
            var sample = new TrainingRecordSample();
            sample.Atribute = attribute;
            if (values != null)
            {
                sample.Values.AddRange(values.Select((v) => new TrainingRecordSampleValue(v)));
                sample.UpdateIndexes();
            }
            return sample;
        }
    }
}
