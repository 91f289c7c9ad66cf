using PeldaRia.UI.ListView;

namespace Sydenor.UI.Spectator.SplitsResults
{
    /// <summary>
    /// Vertical list of split results, fed by its own SplitResultsListDataSource.
    /// </summary>
    public class SplitResultsListView : UIListView
    {
        protected override void Initialize()
        {
            base.Initialize();
            AllowsSelection = false;
            DataSource = new SplitResultsListDataSource();
        }
    }
}
