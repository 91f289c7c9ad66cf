// Stand-in for the Recombee client's request base: the path under the database and the JSON body of one request.
using System.Collections.Generic;

namespace Recombee.ApiClient.ApiRequests
{
    public abstract class Request
    {
        /// <summary>
        /// Path under /{databaseId}, starting with '/'.
        /// </summary>
        public abstract string Path();

        /// <summary>
        /// The JSON body; unset parameters are left out.
        /// </summary>
        public abstract Dictionary<string, object> BodyParameters();
    }
}
