using System;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Challenge
{
    /// <summary>
    /// A challenge as the API lists it. The JSON names are those of the DataMember attributes;
    /// dates are UTC.
    /// </summary>
    public class ChallengeData
    {
        [DataMember(Name = "id")] public int Id { get; set; }
        [DataMember(Name = "title")] public string Title { get; set; }
        /// <summary>
        /// Short description; may hold HTML.
        /// </summary>
        [DataMember(Name = "descShort")] public string Descshort { get; set; }
        [DataMember(Name = "logoUrl")] public string LogoUrl { get; set; }
        [DataMember(Name = "status")] public ChallengeStatus Status { get; set; }
        [DataMember(Name = "dateFrom")] public DateTime DateFrom { get; set; }
        [DataMember(Name = "dateTo")] public DateTime DateTo { get; set; }
        /// <summary>
        /// True when the user is registered for the challenge.
        /// </summary>
        [DataMember(Name = "isSigned")] public bool IsSigned { get; set; }
        [DataMember(Name = "isCompleted")] public bool IsCompleted { get; set; }
        /// <summary>
        /// Career points the challenge gives when completed; 0 for none.
        /// </summary>
        [DataMember(Name = "careerPoints")] public int CareerPoints { get; set; }
    }
}
