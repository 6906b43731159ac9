public static class GlobalVariables
{
    /// <summary>Corners of the camera view on the hexagon grid, the index of each in the view's boundaries.</summary>
    public enum HexAngle
    {
        Top,
        LeftTop,
        Bottom,
        RightBottom
    }
}
