namespace Sydenor.Translation
{
    public static class I18nUtils
    {
        /// <summary>
        /// Loads the texts of the current language from the shipped files at start-up, before the
        /// first screen asks for them.
        /// </summary>
        public static void Init()
        {
            I18n.Instance.Init(new I18nResourceReader());
        }
    }
}
