/*
 * One row of the workout grid. It keeps its cards in order, parents each added card to its own
 * transform and lays the cards out side by side with Space between them. Remove and RemoveAt only
 * drop a card from the list and leave it in the scene, so the caller destroys it, as
 * WorkoutListView.GetItem does. GetLast returns null on an empty row.
 */
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectWorkout
{
    public class WorkoutListViewItem : UIListViewItem
    {
        private readonly List<WorkoutCardSmall> items = new List<WorkoutCardSmall>();

        public float Space { get; set; }
        public int Count => items.Count;

        public void Add(WorkoutCardSmall item)
        {
            item.Parent = transform;
            items.Add(item);
        }

        public void Remove(WorkoutCardSmall item)
        {
            items.Remove(item);
        }

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
        }

        public WorkoutCardSmall Get(int index)
        {
            return items[index];
        }

        public WorkoutCardSmall GetLast()
        {
            return items.LastOrDefault();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The cards share the row's full bounds. HorizontalLayout places them in list order
            // with Space as the gap.
            var bounds = new Rect(0, 0, Width, Height);
            HorizontalLayout.LayoutGroup(items, bounds, Space);
        }
    }
}
