/*
 * Holds the signed-in user's account fields and the Gamecharacter tied to them, and offers static
 * checks for sign-up and password forms. Each check runs its tests in a fixed order and returns
 * the first failing test's localized message, or ValidateInputField.ValidString when all pass, so
 * callers compare the result against that value. The private helpers at the end do the emptiness,
 * length, regex and equality tests.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using I2.Loc;
using UnityEngine;

public class User
{
    private const int MinUsernameLength = 8;
    private const int MaxUsernameLength = 256;
    private const int MinPasswordLength = 8;
    private const int MaxPasswordLength = 128;
    private const int ChinaPhoneNumberLength = 11;
    /// <summary>
    /// Matches one or more ASCII letters or digits across the whole string; length is checked
    /// separately, before this pattern.
    /// </summary>
    private const string RegexValidUsernameString = @"^[A-Za-z0-9]*[A-Za-z0-9][A-Za-z0-9]*$";
    /// <summary>
    /// Same shape as the username pattern, with !, _, - and @ also allowed.
    /// </summary>
    private const string RegexValidPasswordString = @"^[A-Za-z0-9!_\-@]*[A-Za-z0-9!_\-@][A-Za-z0-9!_\-@]*$";
    /// <summary>
    /// Checks only the first two digits. Together with the 11-digit length check, 13812345678
    /// passes and 12812345678 fails.
    /// </summary>
    private const string RegexValidChinaPhoneString = @"^(13|15|17|18)";
    private const string RegexValidGuestMailString = @"^(guest|temp)[0-9]+@dalteto\.example";
    private const string RegexValidMailString = @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$";

    private Gamecharacter _gc;
    public int id { get; set; }
    public string unique_id { get; set; }
    public string account { get; set; }
    public string email { get; set; }
    public string language_setting { get; set; }
    public string twitter_id { get; set; }
    public string google_id { get; set; }
    public string facebook_id { get; set; }
    public string clever_id { get; set; }
    public string qq_connect_id { get; set; }
    public string wechat_id { get; set; }
    public int current_course_id { get; set; }
    public int login_streak { get; set; }
    public int school_id { get; set; }
    public string nickname { get; set; }
    public string realname { get; set; }
    public string avatar_url { get; set; }
    public int grade { get; set; } = -1;
    public List<string> video_sheet = new List<string>();
    public bool need_merge_account { get; set; }
    public Dictionary<string, object> user_missing_data = new Dictionary<string, object>();
    public IReadOnlyList<MissionNotification> MissionNotifications { get; set; }

    /// <summary>
    /// False both when the list was never assigned and when it is empty.
    /// </summary>
    public bool HasMissionNotification => MissionNotifications != null && MissionNotifications.Count > 0;

    /// <summary>
    /// Checks run in this order: blank, then length 8 to 256, then characters. For example, "abc"
    /// fails on length before its characters are examined.
    /// </summary>
    public static string CheckUserName(string username)
    {
        if (!CheckEmpty(username)) return ScriptLocalization.Get("SignIn/Tip/FieldEmpty");
        if (!CheckLength(username, MinUsernameLength, MaxUsernameLength)) return ScriptLocalization.Get("SignUp/Tip/Username8To256");
        return CheckMatchRegex(username, RegexValidUsernameString) ? ValidateInputField.ValidString : ScriptLocalization.Get("SignUp/Tip/UsernameAZ09");
    }

    public static string CheckPhoneNumberFormat(string phoneNumber)
    {
        // Only a China build checks the number; any other country gets the format error message
        // whatever the input.
        return Singleton<BuildConfig>.Instance.Country == "China"
            ? CheckChinaPhoneNumberFormat(phoneNumber)
            : ScriptLocalization.Get("SignUp/Tip/IncorrectPhoneFormat");
    }

    public static string CheckChinaPhoneNumberFormat(string chinaPhoneNumber)
    {
        if (!CheckEmpty(chinaPhoneNumber)) return ScriptLocalization.Get("SignIn/Tip/FieldEmpty");
        if (!CheckLength(chinaPhoneNumber, ChinaPhoneNumberLength, ChinaPhoneNumberLength)) return ScriptLocalization.Get("SignUp/Tip/ChinaPhoneLength");
        return CheckMatchRegex(chinaPhoneNumber, RegexValidChinaPhoneString) ? ValidateInputField.ValidString : ScriptLocalization.Get("SignUp/Tip/IncorrectPhoneFormat");
    }

    public static string CheckPassword(string password)
    {
        if (!CheckEmpty(password)) return ScriptLocalization.Get("SignIn/Tip/FieldEmpty");
        if (!CheckLength(password, MinPasswordLength, MaxPasswordLength)) return ScriptLocalization.Get("SimsPl/Tit/Qxk1Tm582");
        return CheckMatchRegex(password, RegexValidPasswordString) ? ValidateInputField.ValidString : ScriptLocalization.Get("SiuiTo/Hcq/PeyQI10");
    }

    public static string CheckPasswordConfirm(string password, string passwordConfirm)
    {
        if (!CheckEmpty(passwordConfirm)) return ScriptLocalization.Get("SignIn/Tip/FieldEmpty");
        return CheckEqual(password, passwordConfirm) ? ValidateInputField.ValidString : ScriptLocalization.Get("SignUp/Tip/PwdNotEqual");
    }

    /// <summary>
    /// Checks all three fields for blanks, then the new password's length, then that both copies
    /// match, and last its characters. The old password is only checked for being non-blank.
    /// </summary>
    public static string CheckChangePassword(string oldpwd, string pwd, string pwdAgain)
    {
        if (!CheckEmpty(oldpwd) || !CheckEmpty(pwd) || !CheckEmpty(pwdAgain)) return ScriptLocalization.Get("SignIn/Tip/FieldEmpty");
        if (!CheckLength(pwd, MinPasswordLength, MaxPasswordLength)) return ScriptLocalization.Get("SimsPl/Tit/Qxk1Tm582");
        if (!CheckEqual(pwd, pwdAgain)) return ScriptLocalization.Get("SignUp/Tip/PwdNotEqual");
        return CheckMatchRegex(pwd, RegexValidPasswordString) ? ValidateInputField.ValidString : ScriptLocalization.Get("SiuiTo/Hcq/PeyQI10");
    }

    /// <summary>
    /// The pattern is anchored only at the start, so text after the domain still matches.
    /// </summary>
    public static bool IsGuestMail(string email)
    {
        return CheckMatchRegex(email, RegexValidGuestMailString);
    }

    public Gamecharacter Gc()
    {
        return _gc;
    }

    public void SetGc(Gamecharacter gc)
    {
        _gc = gc;
    }

    /// <summary>
    /// True when the server reported any missing user data entries.
    /// </summary>
    public bool IsNeedAddUserInfo()
    {
        return user_missing_data.Count > 0;
    }

    public bool IsUseGuestMail()
    {
        return CheckMatchRegex(email, RegexValidGuestMailString);
    }

    /// <summary>
    /// True when the string has non-whitespace content; a null string throws from Trim.
    /// </summary>
    private static bool CheckEmpty(string str)
    {
        return str.Trim() != "";
    }

    /// <summary>
    /// Both bounds are inclusive, so with a range of 8 to 256, strings of 8 and 256 characters both
    /// pass.
    /// </summary>
    private static bool CheckLength(string str, int minLength, int maxLength)
    {
        return minLength <= str.Length && str.Length <= maxLength;
    }

    private static bool CheckMatchRegex(string str, string regexStr)
    {
        return Regex.IsMatch(str, regexStr);
    }

    private static bool CheckEqual(string str1, string str2)
    {
        return str1 == str2;
    }
}
