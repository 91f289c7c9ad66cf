/*
 * Adds controller and keyboard navigation to the career detail screen. The navigation graph is
 * rebuilt from scratch on Start, whenever the top bar asks, and whenever timeline items change.
 * The top bar can claim navigation entirely. Otherwise the back button, an optional more-info node
 * and the timeline buttons are linked together, with the first timeline entry as the default
 * focus.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.UserProfile.Career.Timeline;

namespace Sydenor.UI.UserProfile.Career
{
    public class CareerDetailScreenDesktop : CareerDetailScreenBase
    {
        protected UINavigation navigation;

        protected override void Start()
        {
            base.Start();
            UpdateNavigation();
        }

        protected override void Initialize()
        {
            base.Initialize();
            navigation = AddComponent<UINavigation>();
            topBar.UpdateNavigationAction = UpdateNavigation;
        }

        protected override void OnTimelineViewItemsChanged()
        {
            base.OnTimelineViewItemsChanged();
            UpdateNavigation();
        }

        private List<Node> GetTimelineNavigationNodes(CareerTimelineView timelineView)
        {
            var nodes = new List<Node>();
            
            nodes.AddRange(timelineView.GetNavigationButtons()
                .Select(b => navigation.Add(b)));
            
            return nodes;
        }
        
        protected virtual Node GetMoreInfoNode()
        {
            // Subclasses may return null, and callers treat null as having no more-info node.
            return navigation.Add(MoreInfoButton.ButtonComponent);
        }

        private void UpdateNavigation()
        {
            // Each rebuild starts from an empty graph, so no nodes from the previous timeline
            // remain.
            navigation.Clear();
            
            var (_, _, _, top, useTopBarNavigation) = topBar.UpdateNavigation(navigation);
            // When the top bar takes over navigation, none of this screen's own nodes are added.
            if (useTopBarNavigation) return;

            var backButtonNode = navigation.Add(BackButton.ButtonComponent);
            var infoNode = GetMoreInfoNode();
            
            var timelineNodes = GetTimelineNavigationNodes(CareerTimelineView);
            
            NavigationNodesFactory.CreateListNavigation(timelineNodes, nodes2D: null, nodes3D: null,
                columns: null, rightRight: backButtonNode);

            // From the top bar node, down leads to the more-info node when there is one, otherwise
            // to the back button.
            if (top)
            {
                top.Down(infoNode ?? backButtonNode);
                backButtonNode.Up(top);
                infoNode?.Up(top);
            }

            var first = timelineNodes.FirstOrDefault();

            // Down from the header buttons leads to the first timeline entry, which is null when
            // the timeline is empty.
            backButtonNode.Down(first).Right(infoNode);
            infoNode?.Left(backButtonNode).Down(first);

            // Default focus is the first timeline entry, or the back button if there is none.
            navigation.Default = first ?? backButtonNode;
            navigation.UpdateTopology();
        }
    }
}
