/*
 * Holds one row of route cards and lays them out side by side across its full rect with Space
 * between.
 */
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectRoute.Routes
{
    /// <summary>
    /// One list row: a horizontal strip of route cards spaced by Space.
    /// </summary>
    public class RouteViewsListViewItem : UIListViewItem
    {
        private readonly List<RouteCard> items = new List<RouteCard>();

        public float Space { get; set; }
        public int Count => items.Count;

        public void Add(RouteCard item)
        {
            // Reparents the card so it moves and recycles along with the row.
            item.Parent = transform;
            items.Add(item);
        }

        public void Remove(RouteCard item)
        {
            // Only drops the card from the list; RoutesListView.GetItem destroys it itself.
            items.Remove(item);
        }

        public RouteCard Get(int index)
        {
            return items[index];
        }

        public RouteCard GetLast()
        {
            // Null on an empty row.
            return items.LastOrDefault();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            HorizontalLayout.LayoutGroup(items, new Rect(0, 0, Width, Height), Space);
        }
    }
}
