/*
 * Drives a UINavigation on the test screen through simulated key presses. Nodes are added for
 * buttons, linked by direction and given a default, and UpdateTopology then selects the default in
 * the event system. Arrow keys follow the links past hidden targets, and Return clicks the
 * selected button. Rebuilding the graph keeps the selected node, and after Deselect an arrow key
 * starts again from the default.
 */
using System;
using PeldaRia.UI;
using Sydenor.Tests.PeldaRia.UI;
using Sydenor.UI.Common.Navigation;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.UI.Common.Navigation
{
    // In the servers' collection: the engine's frames and keys are shared by every test that runs them.
    [Collection(ServerCollection.Name)]
    public class UINavigationTests : UITest
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own navigation
        /// component on the screen.
        /// </summary>
        private readonly UINavigation navigation;

        public UINavigationTests()
        {
            navigation = screen.AddComponent<UINavigation>();
        }

        [Fact]
        public void ArrowKeyMovesSelectionAndSubmitClicksSelectedButton()
        {
            UIButton left = UIRect.Create<UIButton>(screen.transform, "left");
            UIButton right = UIRect.Create<UIButton>(screen.transform, "right");
            int clicks = 0;
            right.OnClick.AddListener(() => clicks++);
            Node leftNode = navigation.Add(left.ButtonComponent);
            Node rightNode = navigation.Add(right.ButtonComponent);
            leftNode.Right(rightNode);
            rightNode.Left(leftNode);
            navigation.Default = leftNode;
            // UpdateTopology applies the links and the default; the assertion right after it shows
            // the default is already selected in the event system.
            navigation.UpdateTopology();
            Assert.Same(left.gameObject, eventSystem.currentSelectedGameObject);

            Press(KeyCode.RightArrow);
            Assert.Same(right.gameObject, eventSystem.currentSelectedGameObject);
            Assert.Same(rightNode, navigation.Selected);
            // Return acts on the selected node, so the one click reaches the right button's
            // listener and not the left one's.
            Press(KeyCode.Return);
            Assert.Equal(1, clicks);
        }

        [Fact]
        public void MovesPassHiddenNodesStopAtNullAndRebuildKeepsSelection()
        {
            UIButton top = UIRect.Create<UIButton>(screen.transform, "top");
            UIButton hidden = UIRect.Create<UIButton>(screen.transform, "hidden");
            UIButton bottom = UIRect.Create<UIButton>(screen.transform, "bottom");
            // Hidden is set before the graph is built, and the first down move from the top skips
            // it and lands on the bottom button.
            hidden.Hidden = true;
            int focusChanges = 0;
            navigation.FocusChanged = () => focusChanges++;
            Func<Node> build = () =>
            {
                navigation.Clear();
                Node a = navigation.Add(top.ButtonComponent);
                Node b = navigation.Add(hidden.ButtonComponent);
                Node c = navigation.Add(bottom.ButtonComponent);
                a.Down(b);
                b.Down(c).Up(a);
                c.Up(b);
                navigation.Default = a;
                // The builder returns the bottom node so the test can check that the rebuilt
                // graph's node for that button is the one selected.
                navigation.UpdateTopology();
                return c;
            };

            build();
            Press(KeyCode.DownArrow);
            Assert.Same(bottom.gameObject, eventSystem.currentSelectedGameObject);
            Press(KeyCode.DownArrow);
            Assert.Same(bottom.gameObject, eventSystem.currentSelectedGameObject);
            // Two changes across the build and both presses: the second press has no link below
            // the bottom node and leaves the selection where it is.
            Assert.Equal(2, focusChanges);

            // Rebuilding clears and re-adds every node, yet the selection goes to the new node for
            // the bottom button rather than back to the default.
            Assert.Same(build(), navigation.Selected);
            navigation.Deselect();
            Assert.Null(navigation.Selected);
            // With nothing selected, an arrow key selects the default node instead of moving from
            // one.
            Press(KeyCode.UpArrow);
            Assert.Same(top.gameObject, eventSystem.currentSelectedGameObject);
        }
    }
}
