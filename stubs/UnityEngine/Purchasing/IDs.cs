// Stand-in for Unity IAP's IDs: a product's ids in the named stores, filled with a collection initializer.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> idOfStore = new Dictionary<string, string>();

        public void Add(string id, string store)
        {
            idOfStore[store] = id;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return idOfStore.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
