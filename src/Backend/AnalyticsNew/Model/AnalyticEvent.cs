/*
 * A serialisable analytics event: a name plus a parameter dictionary that starts empty, written
 * under the keys "name" and "params". ToString shows only the name and the parameter count, so
 * parameter values stay out of logs. A null dictionary counts as 0.
 */
namespace Sydenor.Backend.AnalyticsNew.Model {
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [Serializable]
    public class AnalyticEvent {
        [DataMember(Name="name")]
        public string Name {
            get; 
            set;
        }

        public override string ToString() {
            return $"{nameof(Name)}: {Name}, ParametersCount: {Parameters?.Count ?? 0}";
        }

        [DataMember(Name="params")]
        public Dictionary<string, object> Parameters {
            get; 
            set;
        } = new Dictionary<string, object>();
    }
}
