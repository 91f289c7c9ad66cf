/*
 * Tests the screen stack. Each test adds a ScreensController to the UITest screen, and Push adds a
 * screen with a Recorder that logs its lifecycle calls in order. The lists show which screen gets
 * Appear and Focus as screens are pushed, popped or closed with Escape. A second test shows that
 * an open dialog which blocks Escape takes the first press.
 */
using System.Collections.Generic;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using Sydenor.Tests.Backend;
using Sydenor.UI.Common.Screens;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.PeldaRia.UI.Controller
{
    [Collection(ServerCollection.Name)]
    public class ScreensControllerTests : UITest
    {
        private readonly ScreensController screens;

        public ScreensControllerTests(ServerFixture server)
        {
            server.UseServerIni();
            TestBackend.Start();
            screens = screen.AddComponent<ScreensController>();
        }

        [Fact]
        public void PushedScreenAppearsOnTopAndPopOrEscapeGiveTheFocusBackToTheOneBelow()
        {
            List<string> home = Push<BaseScreen>().Calls;
            List<string> settings = Push<OverlayScreen>().Calls;
            UIScreen settingsScreen = screens.Top;
            // Set before the frame runs, so Escape closes this overlay rather than leaving it.
            settingsScreen.CloseOnEscape = true;
            FrameRunner.RunFrame();
            // Home got its own start-up calls, then lost focus when the overlay was pushed.
            Assert.Equal(new[] { "Awake", "Start", "Appear True", "Focus True", "Focus False" }, home);
            Assert.Equal(new[] { "Awake", "Start", "Appear True", "Focus True" }, settings);
            Assert.Equal(new Vector2(800f, 600f), settingsScreen.Size);
            // The screen below the top one is deactivated, not destroyed.
            Assert.False(screens.Screens[0].Active);

            Press(KeyCode.Escape);
            // After the overlay's four start-up calls, Escape first takes its focus and then
            // closes it.
            Assert.Equal(new[] { "Focus False", "Close" }, settings.GetRange(4, 2));
            Assert.True(settingsScreen.IsDestroyed());
            // Home appears again with false, because it was revealed by a pop rather than pushed,
            // and it gets the focus back.
            Assert.Equal(new[] { "Appear False", "Focus True" }, home.GetRange(5, 2));
            Assert.True(screens.Top.Active);

            Push<BaseScreen>();
            FrameRunner.RunFrame();
            screens.Pop();
            FrameRunner.RunFrame();
            // Pushing and popping another screen repeats the pattern on home: Focus False on the
            // push, then Appear False and Focus True after the pop.
            Assert.Equal(new[] { "Focus False", "Appear False", "Focus True" }, home.GetRange(7, 3));
        }

        [Fact]
        public void EscapeHidesTheDialogThatBlocksItBeforeTheScreenCloses()
        {
            BaseScreen top = UIScreen.CreateScreen<BaseScreen>();
            top.CloseOnEscape = true;
            // The dialogs view is a child of the screen, so the screen's Escape handling can reach
            // it.
            DialogsView dialogs = UIRect.Create<DialogsView>(top.transform);
            screens.Push(top);
            BaseDialog dialog = dialogs.ShowDialog<BaseDialog>();
            dialog.BlockEscape = true;
            FrameRunner.RunFrame();

            // The first Escape only hides the blocking dialog and leaves the screen on top. After
            // a frame, the second Escape closes the screen and the stack is empty.
            Press(KeyCode.Escape);
            Assert.False(dialogs.IsAnyDialogDisplayed);
            Assert.Same(top, screens.Top);
            FrameRunner.RunFrame();
            Press(KeyCode.Escape);
            Assert.Null(screens.Top);
        }

        /// <summary>
        /// Runs a frame after the push, so Awake, Start and the first Appear and Focus calls are
        /// recorded before the caller asserts.
        /// </summary>
        private Recorder Push<T>() where T : UIScreen
        {
            T pushed = UIScreen.CreateScreen<T>();
            Recorder recorder = pushed.AddComponent<Recorder>();
            screens.Push(pushed);
            FrameRunner.RunFrame();
            return recorder;
        }

        /// <summary>
        /// Logs each callback with its argument, for example "Appear True". Awake and Start call
        /// the base method first.
        /// </summary>
        private class Recorder : ScreenController
        {
            public readonly List<string> Calls = new List<string>();

            public override void OnAppear(bool pushed)
            {
                Calls.Add("Appear " + pushed);
            }

            public override void OnFocus(bool focused)
            {
                Calls.Add("Focus " + focused);
            }

            public override void OnClose()
            {
                Calls.Add("Close");
            }

            protected override void Awake()
            {
                base.Awake();
                Calls.Add("Awake");
            }

            protected override void Start()
            {
                base.Start();
                Calls.Add("Start");
            }
        }
    }
}
