/*
 * Point samples in column form: Fields names each column, and every row in Values holds numbers in
 * that same order.
 */
using System;
using System.Runtime.Serialization;

namespace Sydenor.Backend.LiveSegment.Api.Model
{
    [Serializable]
    public class LiveSegmentPointItemData
    {
        [DataMember(Name = "values")]
        public double[][] Values { get; set; }
        
        [DataMember(Name = "fields")]
        public string[] Fields { get; set; }
    }
}
