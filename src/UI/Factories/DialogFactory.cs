using PeldaRia.UI;
using PeldaRia.UI.Dialogs;

namespace Sydenor.UI.Factories
{
    /// <summary>
    /// Makes plain dialogs with a title and a message, to be given actions and shown by a dialogs
    /// view.
    /// </summary>
    public static class DialogFactory
    {
        public static BaseDialog Create(string title, string message)
        {
            BaseDialog dialog = UIRect.Create<BaseDialog>();
            dialog.BackgroundColor = Colors.White;
            dialog.SetCornerRadius(16f);
            dialog.SetTitle(title);
            dialog.SetMessage(message);
            return dialog;
        }
    }
}
