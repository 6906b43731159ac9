/*
 * Wraps PlayerPrefs in typed static properties whose keys are the property names, taken with
 * nameof. Renaming a property therefore changes its key and loses the value already stored. Every
 * setter calls PlayerPrefs.Save at once, so a value written survives an abrupt quit. Getters fall
 * back to a default when the key is absent. Booleans are stored as the ints 1 and 0, and the date
 * as an invariant round-trip string.
 */
using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The settings kept on the device (PlayerPrefs), typed.
/// </summary>
public static class PreferenceManager
{
    /// <summary>
    /// A missing Region reads as "Unknown"; the other strings default to the empty string.
    /// </summary>
    public static string Region { get => GetString(nameof(Region), "Unknown"); set => SetString(nameof(Region), value); }
    public static string Account { get => GetString(nameof(Account)); set => SetString(nameof(Account), value); }
    public static string Password { get => GetString(nameof(Password)); set => SetString(nameof(Password), value); }
    public static string LoginProvider { get => GetString(nameof(LoginProvider)); set => SetString(nameof(LoginProvider), value); }
    public static string LoginProviderId { get => GetString(nameof(LoginProviderId)); set => SetString(nameof(LoginProviderId), value); }
    public static string LastCheckMsgTime { get => GetString(nameof(LastCheckMsgTime)); set => SetString(nameof(LastCheckMsgTime), value); }

    /// <summary>
    /// Ints default to 0 when the key was never written.
    /// </summary>
    public static int AudioVolumeMusic { get => PlayerPrefs.GetInt(nameof(AudioVolumeMusic), 0); set => SetInt(nameof(AudioVolumeMusic), value); }
    public static int LastBattleType { get => PlayerPrefs.GetInt(nameof(LastBattleType), 0); set => SetInt(nameof(LastBattleType), value); }

    public static bool AudioEffectSound { get => GetBool(nameof(AudioEffectSound), true); set => SetBool(nameof(AudioEffectSound), value); }
    /// <summary>
    /// Only a stored 1 reads as true; a missing key reads as the given default, false unless
    /// stated, like AudioEffectSound's true.
    /// </summary>
    public static bool IsFirstLogin { get => GetBool(nameof(IsFirstLogin)); set => SetBool(nameof(IsFirstLogin), value); }
    public static bool IsFirstPurchase { get => GetBool(nameof(IsFirstPurchase)); set => SetBool(nameof(IsFirstPurchase), value); }
    public static bool IsKnowLandCanTrain { get => GetBool(nameof(IsKnowLandCanTrain)); set => SetBool(nameof(IsKnowLandCanTrain), value); }
    public static bool IsUserInfoEmpty { get => GetBool(nameof(IsUserInfoEmpty)); set => SetBool(nameof(IsUserInfoEmpty), value); }
    public static bool HasDoingQset { get => GetBool(nameof(HasDoingQset)); set => SetBool(nameof(HasDoingQset), value); }

    public static DateTime LastMonsterUpdateTime
    {
        // A missing or unparsable value reads as DateTime.MinValue; RoundtripKind keeps the Kind
        // written by the "o" format in the setter.
        get => DateTime.TryParse(GetString(nameof(LastMonsterUpdateTime)), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var time) ? time : DateTime.MinValue;
        set => SetString(nameof(LastMonsterUpdateTime), value.ToString("o", CultureInfo.InvariantCulture));
    }

    public static string QuestionTmpHtmlPath => FileUtil.GetPersistentDataPath(QuestionRenderer.TempFileQuestionHtml);
    public static string QExplanationTmpHtmlPath => FileUtil.GetPersistentDataPath(QuestionRenderer.TempFileExplanationHtml);

    /// <summary>Whether a signed-in user was saved: account and password, or an OpenId provider's id.</summary>
    public static bool HasUserDataInPref()
    {
        // && binds tighter than ||, so this is true either for an account-and-password pair or for
        // a provider id alone; an account without a password with no provider id gives false.
        return !string.IsNullOrEmpty(Account) && !string.IsNullOrEmpty(Password) || !string.IsNullOrEmpty(LoginProviderId);
    }

    public static void ClearAll()
    {
        // Deletes every PlayerPrefs key, including keys written elsewhere without this class, such
        // as the login group id.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
    }

    private static string GetString(string key, string defaultValue = "") => PlayerPrefs.GetString(key, defaultValue);

    /// <summary>
    /// Any stored int other than 1, for example 2, reads as false.
    /// </summary>
    private static bool GetBool(string key, bool defaultValue = false) => PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;

    private static void SetBool(string key, bool value) => SetInt(key, value ? 1 : 0);

    private static void SetString(string key, string value)
    {
        // A null value is stored as the empty string, so the getters never return null for a key
        // this class wrote.
        PlayerPrefs.SetString(key, value ?? "");
        PlayerPrefs.Save();
    }

    private static void SetInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
        PlayerPrefs.Save();
    }
}
