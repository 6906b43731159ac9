/*
 * Models settings stored as ints in Unity PlayerPrefs. Each Preference<T> holds a key and an
 * in-memory Value. Save writes that Value, and SavedValue reads the stored int back and converts
 * it to T.
 */
using System;
using UnityEngine;

namespace Modules.Core.Domain.Preferences
{
    public abstract class Preference
    {
        public string Key { get; }

        protected Preference(string key)
        {
            Key = key;
        }

        public abstract void Save();
    }

    /// A setting kept in PlayerPrefs under Key (values that convert to an int, as bool).
    public abstract class Preference<T> : Preference
    {
        public T Value { get; }

        /// <summary>
        /// Uses Value as the default when the key is absent. For example, a bool Value of true with
        /// no saved key reads 1, which converts back to true.
        /// </summary>
        public T SavedValue => (T) Convert.ChangeType(PlayerPrefs.GetInt(Key, Convert.ToInt32(Value)), typeof(T));

        protected Preference(string key, T value) : base(key)
        {
            Value = value;
        }

        public override void Save() => PlayerPrefs.SetInt(Key, Convert.ToInt32(Value));

        public static explicit operator T(Preference<T> preference) => preference.Value;
    }
}
