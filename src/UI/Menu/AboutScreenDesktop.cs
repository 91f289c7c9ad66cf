/*
 * Desktop variant of the About screen: it supplies the desktop title view and builds the keyboard
 * or controller navigation graph. That graph links the close button, the data-policy and
 * third-party links, one update button and an optional deactivate button into a single vertical
 * loop. Each horizontal move leads back to close.
 */
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Menu
{
    public class AboutScreenDesktop : AboutScreenBase
    {
        protected override TitleViewBase CreateTitleView()
        {
            return UIRect.Create<TitleViewDesktop>(transform);
        }

        protected override void SetupNavigation()
        {
            // With navigation disabled no graph is built at all, and Clear is skipped too.
            if (!navigation.enabled)
            {
                return;
            }

            navigation.Clear();

            var closeNode = navigation.Add(title.CloseButton.ButtonComponent);
            var dataPolicyNode = navigation.Add(moreInfoLinkLabel.GetComponent<Button>());
            var thirdPartyNode = navigation.Add(thirdPartyLinkLabel.GetComponent<Button>());
            // Layouts without a deactivate button get no node, and every link below falls back
            // past it.
            var deactivateNode = deactivateAccountButton != null
                ? navigation.Add(deactivateAccountButton.GetComponent<Button>())
                : null;

            Sydenor.UI.Common.Navigation.Node updateNode = null;
            if (controller.UpdateSupported)
            {
                // Only whichever of the two update buttons is currently active gets a node, so the
                // two never both exist in the graph.
                updateNode = checkForUpdateButton.Active
                    ? navigation.Add(checkForUpdateButton.ButtonComponent)
                    : navigation.Add(updateButton.ButtonComponent);
            }

            // If the update node is visible.
            bool updateVisible = updateNode != null && updateNode.Rect.ActiveInHierarchy;

            // The vertical order is close, data policy, third party, update (if visible),
            // deactivate (if present), and back to close. For example, with no deactivate button
            // and a hidden update node, close goes up to third party and third party goes down to
            // close.
            closeNode.Down(dataPolicyNode).Left(dataPolicyNode)
                .Up(deactivateNode ?? (updateVisible ? updateNode : thirdPartyNode));
            dataPolicyNode.Up(closeNode).Right(closeNode).Down(thirdPartyNode);
            thirdPartyNode.Up(dataPolicyNode).Right(closeNode).Down(updateVisible ? updateNode : deactivateNode ?? closeNode);
            // A node that exists but is hidden still gets links, but no visible node links into
            // it.
            updateNode?.Up(thirdPartyNode).Right(closeNode)
                .Down(deactivateNode ?? closeNode);
            deactivateNode?.Up(updateVisible ? updateNode : thirdPartyNode).Down(closeNode).Right(closeNode);
            // Focus starts on close, the one node that is always present.
            navigation.Default = closeNode;
            navigation.UpdateTopology();
        }
    }
}
