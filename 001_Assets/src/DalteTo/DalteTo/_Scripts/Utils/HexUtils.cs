/*
 * Enumerates hex cells around a centre in HexCoord terms: along the three axes in all six
 * directions or in one chosen direction, or as a filled band of rings. It also finds which axis
 * direction joins two cells. In every method the Z axis is the step (r, -r).
 */
using System;
using System.Collections.Generic;

public static class HexUtils
{
    public enum HexRadialDir
    {
        PosX = 0,
        NegX = 1,
        PosY = 2,
        NegY = 3,
        PosZ = 4,
        NegZ = 5,
        Unknown = -1,
    }

    /// <summary>
    /// Adds six cells per radius, from start to start + distance - 1, in the order +X, -X, +Y, -Y,
    /// +Z, -Z. Distance 2 therefore yields 12 cells, distance 0 or less yields none, and start 0
    /// adds the centre itself six times.
    /// </summary>
    public static IEnumerable<HexCoord> GetRadialNeighbors(HexCoord center, int distance, int start = 1)
    {
        var hexCoords = new List<HexCoord>();
        for (var radialDistance = 0; radialDistance < distance; ++radialDistance)
        {
            var currentRadius = start + radialDistance;
            var hexCoordAxisX = new HexCoord(currentRadius, 0);
            var hexCoordAxisY = new HexCoord(0, currentRadius);
            var hexCoordAxisXy = new HexCoord(currentRadius, -currentRadius);

            var posXCoord = center + hexCoordAxisX;
            var negXCoord = center - hexCoordAxisX;

            var posYCoord = center + hexCoordAxisY;
            var negYCoord = center - hexCoordAxisY;

            var posXyCoord = center + hexCoordAxisXy;
            var negXyCoord = center - hexCoordAxisXy;

            hexCoords.Add(posXCoord);
            hexCoords.Add(negXCoord);

            hexCoords.Add(posYCoord);
            hexCoords.Add(negYCoord);

            hexCoords.Add(posXyCoord);
            hexCoords.Add(negXyCoord);
        }

        return hexCoords;
    }

    public static IEnumerable<HexCoord> GetRadialDirectionNeighbors(HexCoord center, HexRadialDir direction,
        int distance, int start = 1)
    {
        var hexCoords = new List<HexCoord>();
        if (direction == HexRadialDir.Unknown)
            return hexCoords;
        // Even enum values give a positive sign and odd ones a negative sign, while value / 2
        // picks the axis. NegY (3) gives sign -1 and axis 1.
        var dir = (int) direction % 2 == 0 ? 1 : -1;
        var dirValue = (int) direction / 2 % 3;

        for (var radialDistance = 0; radialDistance < distance; ++radialDistance)
        {
            var currentRadius = start + radialDistance;
            HexCoord axis;
            if (dirValue == 0)
            {
                axis = new HexCoord(currentRadius, 0);
            }
            else if (dirValue == 1)
            {
                axis = new HexCoord(0, currentRadius);
            }
            else
            {
                axis = new HexCoord(currentRadius, -currentRadius);
            }

            hexCoords.Add(center + axis * dir);
        }

        return hexCoords;
    }

    /// <summary>
    /// Differences are truncated to int. Two cells count as aligned only for a pure X offset, a
    /// pure Y offset, or an offset with X + Y = 0. So (1,1) to (3,-1) is PosZ, and equal cells give
    /// Unknown.
    /// </summary>
    public static HexRadialDir GetRadialHexDirection(HexCoord start, HexCoord end)
    {
        var diffX = (int) (end.hx - start.hx);
        var diffY = (int) (end.hy - start.hy);
        if (diffX != 0 && diffY == 0)
        {
            return diffX > 0 ? HexRadialDir.PosX : HexRadialDir.NegX;
        }

        if (diffX == 0 && diffY != 0)
        {
            return diffY > 0 ? HexRadialDir.PosY : HexRadialDir.NegY;
        }

        if (diffX != 0 && diffY != 0 && diffX + diffY == 0)
        {
            return diffX > 0 ? HexRadialDir.PosZ : HexRadialDir.NegZ;
        }

        return HexRadialDir.Unknown;
    }

    public static IEnumerable<HexCoord> GetRoundNeighbors(HexCoord center, int distance = 1, int start = 1)
    {
        var hexCoords = new List<HexCoord>();
        // Keeps every cell whose hex distance, the largest of |x|, |y| and |z|, lies in
        // start..maxRange; the y bounds keep |z| within maxRange. Distance 2 with start 2 gives
        // the 12 cells of ring 2, and start 0 includes the centre.
        var maxRange = start + distance - 1;
        for (var x = -maxRange; x <= maxRange; ++x)
        {
            for (var y = Math.Max(-maxRange, -x - maxRange); y <= Math.Min(maxRange, -x + maxRange); ++y)
            {
                var z = -x - y;
                if (Math.Abs(x) >= start || Math.Abs(y) >= start || Math.Abs(z) >= start)
                {
                    hexCoords.Add(center + new HexCoord(x, y));
                }
            }
        }

        return hexCoords;
    }
}
