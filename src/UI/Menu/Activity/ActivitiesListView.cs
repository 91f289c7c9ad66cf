/*
 * A Unity list view for activities: Awake attaches an ActivitiesListViewController component,
 * Initialize sets the scrollbar thickness to 6 and applies the shared scroll view style, and Start
 * makes that controller the list's data source.
 */
using Sydenor.UI.Factories;
using Sydenor.UI.Activity;
using PeldaRia.UI.ListView;
using System;
using System.Collections.Generic;

namespace Sydenor.UI.Menu.Activity
{
    public class ActivitiesListView : UIListView
    {
        public Action<IList<IActivityDataViewModel>> ActivitiesUpdated { get; set; }
        public Action<IActivityDataViewModel> ActivityUpdated { get; set; }

        ActivitiesListViewController controller;
        protected override void Awake()
        {
            base.Awake();
            controller = this.AddComponent<ActivitiesListViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            SetScrollbarThickness(6.0f);
            ScrollViewFactory.SetStyle(this);
        }

        protected override void Start()
        {
            base.Start();
            // The data source is assigned in Start, by which point Awake has already created the
            // controller.
            DataSource = controller;
        }
    }
}
