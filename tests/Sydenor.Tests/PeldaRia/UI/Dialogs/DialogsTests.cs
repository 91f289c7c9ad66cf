/*
 * Shows a dialog with two actions on a dialogs view the size of the test screen. It checks that
 * the dialog is centred and its message label is sized within the insets, then clicks OK, whose
 * action hides the dialog. It also checks that the error view's Retry and Quit buttons each call
 * their action.
 */
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using Sydenor.UI.Factories;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.PeldaRia.UI.Dialogs
{
    [Collection(ServerCollection.Name)]
    public class DialogsTests : UITest
    {
        [Fact]
        public void DialogButtonRunsItsActionAndClosesAndErrorViewRetriesAndQuits()
        {
            UIDialogsView dialogs = UIRect.Create<UIDialogsView>(screen.transform);
            dialogs.Size = screen.Size;
            BaseDialog dialog = DialogFactory.Create("More info", "Visit \"https://sydenor.example/help\"");
            string clicked = null;
            dialog.AddAction(new DialogAction("Cancel", DialogActionStyle.Cancel, () => clicked = "Cancel"));
            dialog.AddAction(new DialogAction("OK", DialogActionStyle.Default, () =>
            {
                clicked = "OK";
                // The action hides the dialog itself; destruction shows only after the next frame.
                dialogs.HideDialog(dialog);
            }));
            // Sized from its message before being shown, so the label width is set by the first
            // frame.
            dialog.SetPreferredSize();
            dialogs.ShowDialog(dialog);
            FrameRunner.RunFrame();
            // The centre of the 800 x 600 test screen.
            Assert.Equal(new Vector2(400f, 300f), dialog.Center);
            // Sized to fit its message within the insets (24 each side).
            Assert.Equal(dialog.Width - 48f, dialog.transform.Find("messageLabel").GetComponent<UILabel>().Width);

            Click(dialog.transform.Find("OK").gameObject);
            Assert.Equal("OK", clicked);
            FrameRunner.RunFrame();
            Assert.True(dialog.IsDestroyed());

            MandatoryDataErrorView error = UIRect.Create<MandatoryDataErrorView>(screen.transform);
            string acted = "";
            error.RetryAction = () => acted += "retry ";
            error.QuitAction = () => acted += "quit";
            Click(error.RetryButton.gameObject);
            Click(error.QuitButton.gameObject);
            // Each click runs its action once, in click order.
            Assert.Equal("retry quit", acted);
        }
    }
}
