/*
 * Wraps one user property value so it serialises as an object with a single "value" field. The
 * parameterless constructor leaves Value null.
 */
namespace Sydenor.Backend.AnalyticsNew.Model {
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class UserPropertyItem {
        public UserPropertyItem(string value) {
            Value = value;
        }

        public UserPropertyItem() : this(null) { }

        [DataMember(Name = "value")]
        public string Value {
            get;
            set;
        }
    }
}
