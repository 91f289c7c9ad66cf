/*
 * Gives the welcome screen a desktop title view and focus navigation between its two buttons.
 */
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;

namespace Sydenor.UI.Login.SignUp
{
    public class WelcomeScreenDesktop : WelcomeScreenBase
    {
        protected UINavigation Navigation;

        protected override TitleViewBase CreateTitleView()
        {
            return UIRect.Create<TitleViewDesktop>(transform, null);
        }

        protected override void Initialize()
        {
            base.Initialize();

            Navigation = this.AddComponent<UINavigation>();
            // This runs after base.Initialize, which creates the title view and continue button
            // that the graph links.
            SetupNavigation();
        }

        protected virtual void SetupNavigation()
        {
            Navigation.Clear();

            var closeButtonNode = Navigation.Add(TitleView.CloseButton.ButtonComponent);
            var continueButtonNode = Navigation.Add(ContinueButton.ButtonComponent);

            // Each node points to the other both up and down, so focus moves between the two in
            // either direction; it starts on the close button.
            closeButtonNode.Down(continueButtonNode).Up(continueButtonNode);
            continueButtonNode.Down(closeButtonNode).Up(closeButtonNode);

            Navigation.Default = closeButtonNode;
            Navigation.UpdateTopology();
        }
    }
}
