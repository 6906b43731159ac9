/*
 * Converts hex grid coordinates to flat pixel positions and back with a fixed matrix and its
 * inverse. Both are scaled by a cell distance, which by default comes from MapUtils.MapSetting.
 */
using UnityEngine;

public static class HexConvertUtils
{
    private static Matrix4x4 _hexToPixelMatrix;
    private static Matrix4x4 _pixelToHexMatrix;

    /// <summary>
    /// Pixel x = √3/2·hx and pixel y = 0.5·hx + hy, and the second matrix inverts this. Hex (2, 0)
    /// at distance 1 gives about (1.732, 1) and maps back to (2, 0). Row 2 stays zero, so the
    /// output z is always 0.
    /// </summary>
    static HexConvertUtils()
    {
        _hexToPixelMatrix = new Matrix4x4();
        _hexToPixelMatrix.SetRow(0, new Vector4(0.5f * Mathf.Sqrt(3), 0, 0, 0));
        _hexToPixelMatrix.SetRow(1, new Vector4(0.5f, 1, 0, 0));

        _pixelToHexMatrix = new Matrix4x4();
        _pixelToHexMatrix.SetRow(0, new Vector4(2 / Mathf.Sqrt(3), 0, 0, 0));
        _pixelToHexMatrix.SetRow(1, new Vector4(-1 / Mathf.Sqrt(3), 1, 0, 0));
    }

    /// <summary>
    /// Maps each atan2 angle into 0..360 (a negative y adds 360) and returns the angle of to minus
    /// the angle of from. From (1,0) to (0,-1) gives 270.
    /// </summary>
    public static float Angle(Vector3 from, Vector3 to)
    {
        float a;
        if (from.y < 0f)
            a = 360f - Mathf.Atan2(from.y, from.x) * 57.29578f * -1f;
        else
            a = Mathf.Atan2(from.y, from.x) * 57.29578f;

        float b;
        if (to.y < 0f)
            b = 360f - Mathf.Atan2(to.y, to.x) * 57.29578f * -1f;
        else
            b = Mathf.Atan2(to.y, to.x) * 57.29578f;
        return b - a;
    }

    public static Vector3 Hex2Pixel(Vector3 hexCoord, float distance)
    {
        return _hexToPixelMatrix.MultiplyPoint3x4(hexCoord) * distance;
    }
    
    public static Vector3 Pixel2Hex(Vector3 pixCoord, float distance)
    {
        return _pixelToHexMatrix.MultiplyPoint3x4(pixCoord) / distance;
    }

    public static Vector3 Hex2Pixel(Vector3 hexCoord)
    {
        return Hex2Pixel(hexCoord, MapUtils.MapSetting.cellDistance);
    }

    public static Vector3 Pixel2Hex(Vector3 pixCoord)
    {
        return Pixel2Hex(pixCoord, MapUtils.MapSetting.cellDistance);
    }

    /// <summary>
    /// Mathf.Round sends halves to the even integer, so 2.5 becomes 2.
    /// </summary>
    public static Vector3 Round(Vector3 vec)
    {
        vec.x = Mathf.Round(vec.x);
        vec.y = Mathf.Round(vec.y);
        vec.z = Mathf.Round(vec.z);
        return vec;
    }
}
