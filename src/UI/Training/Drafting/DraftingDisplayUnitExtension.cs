/*
 * Maps a drafting display unit to its localized settings text: Percent gets its own text, and
 * every other value, watts included, gets the watt text.
 */
using Sydenor.Translation;

namespace Sydenor.UI.Training.Drafting
{
    public static class DraftingDisplayUnitExtension
    {
        /// <summary>
        /// The settings item text of the unit.
        /// </summary>
        public static string HumanReadableValue(this DraftingDisplayUnit unit)
        {
            switch (unit)
            {
                case DraftingDisplayUnit.Percent:
                    return I18n.Settings.Get(Localization.SettingsDraftingSavingPercent);
                default:
                    return I18n.Settings.Get(Localization.SettingsDraftingSavingWatt);
            }
        }
    }
}
