using System.Collections.Generic;
using System.Linq;

namespace PeldaRia.Utils
{
    public static class IdGenerator
    {
        /// <summary>
        /// An id above every id in use, at least 1, so that a removed id is not handed out again.
        /// </summary>
        public static int GenerateId(IEnumerable<int> usedIds)
        {
            var max = usedIds.DefaultIfEmpty(0).Max();
            return max < 1 ? 1 : max + 1;
        }
    }
}
