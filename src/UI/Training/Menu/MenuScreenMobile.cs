namespace Sydenor.UI.Training.Menu
{
    /// <summary>
    /// Touch layout: no focus navigation, so no navigation map is built.
    /// </summary>
    public class MenuScreenMobile : MenuScreen
    {
        protected override void Initialize()
        {
            base.Initialize();

            Navigation.enabled = false;
        }
    }
}
