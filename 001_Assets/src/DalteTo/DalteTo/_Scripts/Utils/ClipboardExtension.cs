/*
 * Puts the text on the system clipboard through GUIUtility.
 */
using UnityEngine;

public static class ClipboardExtension
{
    public static void CopyToClipboard(string text)
    {
        GUIUtility.systemCopyBuffer = text;
    }
}
