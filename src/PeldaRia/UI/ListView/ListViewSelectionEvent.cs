using System;
using System.Collections.Generic;

namespace PeldaRia.UI.ListView
{
    /// <summary>
    /// The event a list view raises with the section and row of the item a person selected; its
    /// listeners are called in the order added.
    /// </summary>
    public class ListViewSelectionEvent
    {
        private readonly List<Action<int, int>> listeners = new List<Action<int, int>>();

        public void AddListener(Action<int, int> call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(Action<int, int> call)
        {
            listeners.Remove(call);
        }

        public void Invoke(int section, int row)
        {
            foreach (Action<int, int> call in listeners.ToArray())
            {
                call(section, row);
            }
        }
    }
}
