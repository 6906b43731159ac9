/*
 * Scrolls a ScrollRect to its top; a normalized position of 1 is the top edge.
 */
using UnityEngine;
using UnityEngine.UI;

public static class CustomExtentions
{
    public static void MoveToTop(this ScrollRect scrollRect)
    {
        scrollRect.verticalNormalizedPosition = 1;
    }
}
