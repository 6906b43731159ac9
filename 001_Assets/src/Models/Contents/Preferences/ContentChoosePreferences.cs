/*
 * Preferences for the content chooser, holding one setting that controls whether the
 * improper-grade tip is shown. Changing the setting returns a new preferences object.
 */
using System.Collections.Generic;
using Modules.Core.Domain.Preferences;

namespace Models.Contents.Preferences
{
    public class ContentChoosePreferences : Modules.Core.Domain.Preferences.Preferences
    {
        /// <summary>
        /// Reads the stored preference through its explicit conversion to bool.
        /// </summary>
        public bool IsShowImproperGradeTip => (bool) PreferenceIsShowImproperGradeTip;

        /// <summary>
        /// A new single-item array is built on each read.
        /// </summary>
        public override IReadOnlyList<Preference> AllPreferences => new PreferenceShowImproperGradeTip[]
        {
            PreferenceIsShowImproperGradeTip
        };

        private PreferenceShowImproperGradeTip PreferenceIsShowImproperGradeTip { get; }

        /// <summary>
        /// The current instance is left unchanged, and the caller must keep the returned one.
        /// </summary>
        public ContentChoosePreferences DoNotShowImproperGradeTip() =>
            new ContentChoosePreferences(
                PreferenceIsShowImproperGradeTip.SetValue(false)
            );

        private ContentChoosePreferences(PreferenceShowImproperGradeTip preferenceIsShowImproperGradeTip)
        {
            PreferenceIsShowImproperGradeTip = preferenceIsShowImproperGradeTip;
        }

        public static ContentChoosePreferences Restore(PreferenceShowImproperGradeTip preferenceIsShowImproperGradeTip) =>
            new ContentChoosePreferences(preferenceIsShowImproperGradeTip);

        protected override IEnumerable<object> GetEqualityComponents()
        {
            yield return PreferenceIsShowImproperGradeTip;
        }
    }
}
