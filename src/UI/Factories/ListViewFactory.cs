using PeldaRia.UI.ListView;

namespace Sydenor.UI.Factories
{
    /// <summary>
    /// Styles the list views of the workout screens: thin scroll bars with faint white handles.
    /// </summary>
    public static class ListViewFactory
    {
        private const float ScrollbarThickness = 4f;

        public static void SetStyle(UIListView listView)
        {
            listView.SetScrollbarThickness(ScrollbarThickness);
            ScrollViewFactory.SetStyle(listView.VerticalScrollBar, Colors.Workouts.White24);
            ScrollViewFactory.SetStyle(listView.HorizontalScrollBar, Colors.Workouts.White24);
        }
    }
}
