/*
 * Builds the phone-number requests for account sign-up: checking whether a number is taken,
 * sending an SMS code, checking that code, then setting a password with it. Each method appends a
 * path to the shared phone_verify base and sends the number under "cellphone". The later steps
 * also carry "code". The methods only build requests, so callers must keep the steps in order
 * themselves.
 */
using System.Collections.Generic;
using BestHTTP;

public static class APIUserPhone
{
    private static string ModulePhoneVerify
    {
        get
        {
            return $"{ServerDef.Host}/api/user/phone_verify";
        }
    }

    public static ValderixRequest CheckNumberExists(string phoneNumber)
    {
        var module = $"{ModulePhoneVerify}/check_occupied";
        var data = new Dictionary<string, object>
        {
            {"cellphone", phoneNumber}
        };
        return new ValderixRequest(module, data, false);
    }

    public static ValderixRequest GetSmsVerifyCode(string phoneNumber)
    {
        var module = $"{ModulePhoneVerify}/send_sms";
        var data = new Dictionary<string, object>
        {
            {"cellphone", phoneNumber},
        };
        return new ValderixRequest(module, data, false);
    }

    public static ValderixRequest CheckSmsVerifyCodeValidation(string phoneNumber, string verifyCode)
    {
        var module = $"{ModulePhoneVerify}/verify_sms";
        var data = new Dictionary<string, object>
        {
            {"cellphone", phoneNumber},
            {"code", verifyCode},
        };
        return new ValderixRequest(module, data, false);
    }

    public static ValderixRequest SignUpWithPhoneNumber(string phoneNumber, string verifyCode, string password)
    {
        var module = $"{ModulePhoneVerify}/update_password";
        // password_confirm always matches password, because both come from the same argument.
        var data = new Dictionary<string, object>
        {
            {"cellphone", phoneNumber},
            {"code", verifyCode},
            {"password", password},
            {"password_confirm", password},
        };
        return new ValderixRequest(module, data, false);
    }
}
