/*
 * Plain data holder for a points total, a career FTP value and a points checksum. Each is mapped
 * to the same lowercase key for both data-contract and XML serialization.
 */
using System;
using System.Xml.Serialization;

namespace Sydenor.Backend.Activity
{
    public class ActivityCareerInfoData
    {
        [System.Runtime.Serialization.DataMember(Name = "points")]
        [XmlElement(ElementName = "points")] public int SydenorPoints;

        [System.Runtime.Serialization.DataMember(Name = "careerFtp")]
        [XmlElement(ElementName = "careerFtp")]
        public double CareerFtp;

        /// <summary>
        /// The checksum is stored as an unsigned 32-bit value, and nothing in this type computes it
        /// or compares it with SydenorPoints.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "pointsChecksum")]
        [XmlElement(ElementName = "pointsChecksum")]
        public UInt32 SydenorPointsChecksum;
    }
}
