using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Training.Riders;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.NearbyRiders
{
    /// <summary>
    /// The nearby riders list: one RiderView a rider, stacked in route order (the rider ahead at
    /// the top); a row eases to its new place when riders overtake each other. The layouts differ
    /// in the number of rows and the row size.
    /// </summary>
    public abstract class NearbyRidersViewBase : UIView
    {
        private readonly Dictionary<int, RiderView> riderViews = new Dictionary<int, RiderView>();

        public NearbyRidersController Controller { get; private set; }

        public abstract int MaxRows { get; }

        protected abstract Vector2 RowSize { get; }

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<NearbyRidersController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            RaycastTarget = false;
        }

        /// <summary>
        /// Shows these riders, in this order, from the place firstOrder on; rows of riders no longer
        /// shown are removed.
        /// </summary>
        public void SetRiders(List<IRouteRider> riders, int firstOrder, int leaderId)
        {
            foreach (int riderId in riderViews.Keys.Where(id => riders.All(r => r.Id != id)).ToList())
            {
                Destroy(riderViews[riderId].gameObject);
                riderViews.Remove(riderId);
            }

            for (int i = 0; i < riders.Count; i++)
            {
                RiderView riderView;
                if (!riderViews.TryGetValue(riders[i].Id, out riderView))
                {
                    riderView = UIRect.Create<RiderView>(transform, "RiderView");
                    riderView.Size = RowSize;
                    riderView.SetRiderItems(riders[i], riders[i].Id == leaderId);
                    riderViews[riders[i].Id] = riderView;
                }
                riderView.UpdateOrder(firstOrder + i);
            }

            Height = riders.Count * RowSize.y;
            Width = RowSize.x;
            NeedsLayoutChildren = true;
        }

        public RiderView GetRiderView(int riderId)
        {
            RiderView riderView;
            riderViews.TryGetValue(riderId, out riderView);
            return riderView;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (riderViews.Count == 0)
            {
                return;
            }
            float firstOrder = riderViews.Values.Min(v => v.Order);
            foreach (RiderView riderView in riderViews.Values)
            {
                riderView.Left = 0;
                riderView.Top = (riderView.Order - (float)Math.Floor(firstOrder)) * RowSize.y;
            }
        }

        protected override void Update()
        {
            base.Update();
            // Rows ease between places, so they are placed again each frame.
            if (riderViews.Count > 0)
            {
                NeedsLayoutChildren = true;
            }
        }
    }
}
