namespace Sydenor.UI.Menu.Settings
{
    /// <summary>
    /// Message carrying the newly selected language of the app.
    /// </summary>
    public class SelectedLanguageChangedMessage
    {
        public string Lang { get; private set; }

        public SelectedLanguageChangedMessage(string lang)
        {
            Lang = lang;
        }
    }
}
