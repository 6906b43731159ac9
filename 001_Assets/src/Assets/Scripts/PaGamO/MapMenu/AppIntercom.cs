using UnityEngine;

/// <summary>
/// The game's wrapper of the Intercom support chat. Stand-in: no chat SDK ships here, so Open only logs the request.
/// </summary>
public static class AppIntercom
{
    public static void Open()
    {
        Debug.Log("Intercom support chat opened");
    }
}
