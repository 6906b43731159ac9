/*
 * Builds requests for the friends feature: loading friend data, searching, sending, accepting,
 * rejecting and cancelling invitations, ending a friendship, sending and collecting energy, and
 * finding a friend's territory. Each method appends an action name to the friends base path. Where
 * one character is involved, that character's id is sent as a string under "gc_id". The lookups go
 * out as GET and the state changes as PUT, and all of them pass 20 and 4 as the remaining
 * arguments.
 */
using System.Collections.Generic;
using BestHTTP;

public static class APIFriends
{
    /// <summary>
    /// This is a property rather than a stored string, so ServerDef.Host is read on every call and
    /// a changed host applies to requests built afterwards.
    /// </summary>
    private static string Module
    {
        get
        {
            return $"{ServerDef.Host}/friends";
        }
    }

    public static ValderixRequest RefreshData()
    {
        var module = $"{Module}/get_data";
        return new ValderixRequest(module, null, true, 20, 4, HTTPMethods.Get);
    }

    public static ValderixRequest UnFriend(int gcId)
    {
        var module = $"{Module}/refuse_relationship";
        var data = new Dictionary<string, object>
        {
            { "gc_id", gcId.ToString() }
        };
        return new ValderixRequest(module, data, true, 20, 4, HTTPMethods.Put);
    }

    public static ValderixRequest SendEnergyToFriend(int friendGcId)
    {
        var module = $"{Module}/send_energy";
        var data = new Dictionary<string, object>
        {
            { "gc_id", friendGcId.ToString() }
        };
        return new ValderixRequest(module, data, true, 20, 4, HTTPMethods.Put);
    }

    public static ValderixRequest ReceiveEnergyFromFriend(int friendGcId)
    {
        var module = $"{Module}/get_energy";
        var data = new Dictionary<string, object>
        {
            { "gc_id", friendGcId.ToString() }
        };
        return new ValderixRequest(module, data, true, 20, 4, HTTPMethods.Put);
    }

    public static ValderixRequest Search(string words)
    {
        var module = $"{Module}/search";
        var data = new Dictionary<string, object>
        {
            { "words", words }
        };
        return new ValderixRequest(module, data, true, 20, 4, HTTPMethods.Get);
    }

    public static ValderixRequest AcceptInvitation(int fromGcId)
    {
        var module = $"{Module}/agree_invitation";
        var data = new Dictionary<string, object>
        {
            { "gc_id", fromGcId.ToString() }
        };
        return new ValderixRequest(module, data, true, 20, 4, HTTPMethods.Put);
    }

    public static ValderixRequest RejectInvitation(int fromGcId)
    {
        var module = $"{Module}/refuse_invitation";
        var data = new Dictionary<string, object>
        {
            { "gc_id", fromGcId.ToString() }
        };
        return new ValderixRequest(module, data, true, 20, 4, HTTPMethods.Put);
    }

    /// <summary>
    /// Whatever id is passed is sent as "gc_id", the same key every other per-character call here
    /// uses.
    /// </summary>
    public static ValderixRequest SendInvitation(int fromGcId)
    {
        var module = $"{Module}/send_invitation";
        var data = new Dictionary<string, object>
        {
            { "gc_id", fromGcId.ToString() }
        };
        return new ValderixRequest(module, data, true, 20, 4, HTTPMethods.Put);
    }

    public static ValderixRequest RollbackInvitation(int toGcId)
    {
        var module = $"{Module}/cancel_invitation";
        var data = new Dictionary<string, object>
        {
            { "gc_id", toGcId.ToString() }
        };
        return new ValderixRequest(module, data, true, 20, 4, HTTPMethods.Put);
    }

    public static ValderixRequest ToFriendsTerritory(int toGcId)
    {
        // Unlike the other actions, this path ends in .json, and the id goes out with a GET.
        var module = $"{Module}/center_position.json";
        var data = new Dictionary<string, object>
        {
            { "gc_id", toGcId.ToString() }
        };
        return new ValderixRequest(module, data, true, 20, 4, HTTPMethods.Get);
    }

    public static ValderixRequest TakeReceiveAtOnce()
    {
        // Sends no body and no id, unlike the other PUT calls.
        return new ValderixRequest($"{Module}/take_receive_at_once", null, true, 20, 4, HTTPMethods.Put);
    }
}
