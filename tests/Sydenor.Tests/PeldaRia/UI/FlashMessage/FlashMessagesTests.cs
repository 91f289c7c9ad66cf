/*
 * Shows three flash messages at once and checks how they stack: the update and the error share the
 * top edge one below the other, and the warning sits along the bottom at full width. The update's
 * button runs its callback and removes it, so the error moves up. The warning hides once its time
 * has passed, and the error hides on its own button.
 */
using PeldaRia.UI;
using PeldaRia.UI.FlashMessage;
using Sydenor.Backend.Updater;
using Sydenor.UI.Factories;
using Sydenor.UI.Update;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.PeldaRia.UI.FlashMessage
{
    [Collection(ServerCollection.Name)]
    public class FlashMessagesTests : UITest
    {
        [Fact]
        public void FlashMessagesStackAtTheirEdgeAndHideAfterTheirTimeOrOnTheirButton()
        {
            screen.AddComponent<FlashMessagesController>();
            // Each RunFrame now advances half a second. The warning's 2 s are used up on the
            // fourth frame: it is still shown after three, 1.5 s.
            FrameRunner.FixedStep = 0.5f;
            int updates = 0;
            UpdaterFlashMessage update = FlashMessageFactory.CreateUpdateAvailableMessage(() => updates++, new VersionUpdateInfo { LatestVersion = "2.1" });
            UIFlashMessage error = FlashMessageFactory.CreateError("No connection");
            UIFlashMessage warning = FlashMessageFactory.CreateWarning("Trainer lost", FlashMessageLocation.Bottom, 2f);
            update.Show();
            error.Show();
            warning.Show();
            FrameRunner.RunFrame();
            Assert.Equal(new Vector2(0f, 0f), update.Position);
            Assert.Equal(update.Bottom, error.Top);
            Assert.Equal(new Vector2(800f, 600f), new Vector2(warning.Width, warning.Bottom));

            Click(update.ActionButton.gameObject);
            Assert.Equal(1, updates);
            FrameRunner.RunFrame();
            FrameRunner.RunFrame();
            // Two frames after the click the update is gone, and the error takes its place at the
            // top.
            Assert.True(update.IsDestroyed());
            Assert.Equal(0f, error.Top);
            Assert.True(warning.Shown);
            FrameRunner.RunFrame();
            Assert.False(warning.Shown);

            Click(error.HideButton.gameObject);
            Assert.False(error.Shown);
        }
    }
}
