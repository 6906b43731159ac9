/*
 * The stored preference deciding whether the improper-grade tip appears, kept under a fixed key
 * and defaulting to true.
 */
using Modules.Core.Domain.Preferences;

namespace Models.Contents.Preferences
{
    public class PreferenceShowImproperGradeTip : Preference<bool>
    {
        private const string PrefKey = "PrefKeyShowImproperGradeTip";
        private const bool DefaultValue = true;

        /// <summary>
        /// Creates a new preference with the same key. The current instance is not modified.
        /// </summary>
        public PreferenceShowImproperGradeTip SetValue(bool value)
        {
            return new PreferenceShowImproperGradeTip(value);
        }

        private PreferenceShowImproperGradeTip(bool value) : base(PrefKey, value)
        {
        }

        public static PreferenceShowImproperGradeTip Create(bool value) => new PreferenceShowImproperGradeTip(value);

        public static PreferenceShowImproperGradeTip Default => new PreferenceShowImproperGradeTip(DefaultValue);
    }
}
