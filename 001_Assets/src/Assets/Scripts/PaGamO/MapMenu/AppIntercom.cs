using UnityEngine;

/// <summary>
/// The game's wrapper of the Intercom support chat. Stand-in: no chat SDK ships here, so Open only records and logs the request.
/// </summary>
public static class AppIntercom
{
    public static bool IsOpen { get; private set; }

    public static void Open()
    {
        IsOpen = true;
        Debug.Log("Intercom support chat opened");
    }
}
