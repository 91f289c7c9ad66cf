// Stand-in for the Recombee client's Recommendation: one recommended item and its returned properties.
using System.Collections.Generic;

namespace Recombee.ApiClient.Bindings
{
    public class Recommendation
    {
        public Recommendation(string id, Dictionary<string, object> values)
        {
            Id = id;
            Values = values ?? new Dictionary<string, object>();
        }

        public string Id { get; }

        /// <summary>
        /// Property values as JSON gives them: string, long, double, bool, null, List&lt;object&gt;
        /// or Dictionary&lt;string, object&gt;.
        /// </summary>
        public Dictionary<string, object> Values { get; }
    }
}
