/*
 * Compares two vectors per component with Mathf.Approximately; true only when all three match.
 */
using UnityEngine;

public static class VectorExtension
{
    public static bool Approximately(this Vector3 a, Vector3 b)
    {
        return Mathf.Approximately(a.x, b.x) && Mathf.Approximately(a.y, b.y) && Mathf.Approximately(a.z, b.z);
    }
}
