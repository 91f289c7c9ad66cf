/*
 * Checks language fallback. An unknown code switches to English with its long name, missing texts
 * fall back to English with their arguments filled in, and an unknown key comes back as the key
 * itself. A supported code keeps its own code but still shows English texts.
 */
using Sydenor.Translation;
using Xunit;

namespace Sydenor.Tests.Translation
{
    public class I18nTests
    {
        [Fact]
        public void UnsupportedLanguageFallsBackToEnglishTextsWithArgumentsFilledIn()
        {
            I18nUtils.Init();
            I18n.Instance.SetLang("xx");

            Assert.Equal("en", I18n.Instance.Lang);
            Assert.Equal("English", I18n.Instance.LangLong);
            Assert.Equal("Cancel", I18n.General.Get(Localization.CancelButton));
            Assert.Contains("3", I18n.Dashboard.Get(Localization.ChallengesDayLeft, 3));
            Assert.Equal("noSuchKey", I18n.Other.Get("noSuchKey"));
        }

        [Fact]
        public void SupportedLanguageWithoutItsOwnFileShowsEnglish()
        {
            I18n.Instance.SetLang("de");

            Assert.Equal("de", I18n.Instance.Lang);
            Assert.Equal("Cancel", I18n.General.Get(Localization.CancelButton));
            // The language lives on the shared I18n instance, so English is set back for later
            // tests that read texts.
            I18n.Instance.SetLang("en");
        }
    }
}
