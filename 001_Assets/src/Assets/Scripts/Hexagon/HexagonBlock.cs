/*
 * Tracks one block of the hex map: a parallelogram of hex coordinates given by two sets of corner
 * coordinates, plus the hexagons registered to it. The cached corners drive the retrieval ranges
 * and the inside test, and the plain corners drive the collection of existing hexagons. Both use
 * the same column-by-column walk, in which each column's y range is shifted by the slope times
 * that column's x offset. Lookups go through the HexagonManager singleton, and each new block
 * takes the next number from a counter that all blocks share.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HexagonBlock
{
    public int BlockIndex { get; }

    public IEnumerable<Hexagon> Hexagons
    {
        // Returns an array snapshot, so registering or unregistering during enumeration does not
        // change it.
        get { return _blockHexagons.Values.ToArray(); }
    }

    public bool IsEmpty
    {
        get { return _blockHexagons.Count == 0; }
    }

    public bool IsSelf
    {
        // True when the hexagon at the manager's self center coordinate has been registered in
        // this block.
        get { return _blockHexagons.ContainsKey(Singleton<HexagonManager>.Instance.GetSelfCenterHexCoord().key); }
    }

    private readonly IDictionary<(int, int), Hexagon> _blockHexagons = new Dictionary<(int, int), Hexagon>();
    private static int _currentBlockIndex = 0;
    private readonly HexCoord[] _blockCachedHexBoundaries;
    private readonly HexCoord[] _blockHexBoundaries;

    public HexagonBlock(HexCoord[] blockCachedHexBoundaries, HexCoord[] blockHexBoundaries)
    {
        BlockIndex = GetNewBlockIndex();
        _blockCachedHexBoundaries = blockCachedHexBoundaries;
        _blockHexBoundaries = blockHexBoundaries;
    }

    /// <summary>
    /// Returns, keyed by column x, an inclusive [lowY, highY] row range still to fetch within the
    /// cached corners. A column the manager holds nothing for gets its full range; any other column
    /// has the rows already present trimmed from both ends.
    /// </summary>
    public Dictionary<int, int[]> GetHexagonsToRetrieveInBlock()
    {
        var gridLeftTop = _blockCachedHexBoundaries[(int)GlobalVariables.HexAngle.Top];
        var gridLeftBottom = _blockCachedHexBoundaries[(int)GlobalVariables.HexAngle.LeftTop];

        var gridRightBottom = _blockCachedHexBoundaries[(int)GlobalVariables.HexAngle.Bottom];

        var yDiffInRightGrid = (gridRightBottom - gridLeftBottom).slope;

        var retrievedHexagonCoords = new Dictionary<int, int[]>();

        int xStartPoint = Mathf.RoundToInt(gridLeftBottom.hx);
        int xEndPoint = Mathf.RoundToInt(gridRightBottom.hx);
        for (float x = xStartPoint; x <= xEndPoint; x++)
        {
            // With the left-bottom corner at (0,0), a left-top y of 4 and a slope of 0.5, column x
            // 2 gives slopePoint 1, so its rows run from 1 to 5.
            float slopePoint = (x - gridLeftBottom.hx) * yDiffInRightGrid;

            int lowestY = Mathf.RoundToInt(gridLeftBottom.hy + slopePoint);
            int highestY = Mathf.RoundToInt(gridLeftTop.hy + slopePoint);

            var hexagonYs = Singleton<HexagonManager>.Instance.GetHexagonsByX((int)x);

            var traversedYRange = new int[2];
            if (hexagonYs != null)
            {
                int minTraversedY;
                // The upward scan stops at the first row not yet present, and the downward scan
                // does the same from the top. With rows 0 to 5 and rows 0, 1, 4 and 5 present, the
                // range becomes [2, 3], and any loaded rows between the two gaps stay inside it.
                for (minTraversedY = lowestY; minTraversedY <= highestY; minTraversedY++)
                {
                    if (!hexagonYs.ContainsKey(minTraversedY))
                        break;
                }
                int maxTraversedY;
                for (maxTraversedY = highestY; maxTraversedY >= lowestY; maxTraversedY--)
                {
                    if (!hexagonYs.ContainsKey(maxTraversedY))
                        break;
                }

                // When every row is present the scans cross (min = highest + 1, max = lowest - 1),
                // and the column is left out.
                if (minTraversedY <= maxTraversedY)
                {
                    traversedYRange[0] = minTraversedY;
                    traversedYRange[1] = maxTraversedY;
                    retrievedHexagonCoords.Add((int)x, traversedYRange);
                }
            }
            else
            {
                traversedYRange[0] = lowestY;
                traversedYRange[1] = highestY;
                retrievedHexagonCoords.Add((int)x, traversedYRange);
            }
        }
        return retrievedHexagonCoords;
    }

    /// <summary>
    /// Walks the same parallelogram over the non-cached corners and returns the hexagons the
    /// manager already holds, column by column from bottom to top; coordinates with no hexagon are
    /// skipped.
    /// </summary>
    public List<Hexagon> GetHexagonsInBlock()
    {
        var gridLeftTop = _blockHexBoundaries[(int)GlobalVariables.HexAngle.Top];
        var gridLeftBottom = _blockHexBoundaries[(int)GlobalVariables.HexAngle.LeftTop];

        var gridRightBottom = _blockHexBoundaries[(int)GlobalVariables.HexAngle.Bottom];

        List<Hexagon> hexagonsInBlock = new List<Hexagon>();

        var yDiffInRightGrid = (gridRightBottom - gridLeftBottom).slope;

        int xStartPoint = Mathf.RoundToInt(gridLeftBottom.hx);
        int xEndPoint = Mathf.RoundToInt(gridRightBottom.hx);
        for (float x = xStartPoint; x <= xEndPoint; x++)
        {
            float slopePoint = (x - gridLeftBottom.hx) * yDiffInRightGrid;

            int lowestY = Mathf.RoundToInt(gridLeftBottom.hy + slopePoint);
            int highestY = Mathf.RoundToInt(gridLeftTop.hy + slopePoint);
            for (int y = lowestY; y <= highestY; y++)
            {
                var targetCoordToRetrieve = new HexCoord(x, y);

                var hexagon = Singleton<HexagonManager>.Instance.GetHexagon(targetCoordToRetrieve);
                if (hexagon != null)
                {
                    hexagonsInBlock.Add(hexagon);
                }
            }
        }

        return hexagonsInBlock;
    }

    /// <summary>
    /// Takes the block's hexagons that are marked as fighting and keeps only their Fighting entries
    /// whose sound has not been played yet.
    /// </summary>
    public List<Fighting> GetCurrentFighting()
    {
        return GetHexagonsInBlock()
        .Where((h) => h.HexData.isFighting)
        .Select((l) => l.Fighting)
        .Where((f) => !f.isSoundPlayed)
        .ToList();
    }

    /// <summary>
    /// Unlike the loops, x is compared unrounded against the corner x values, and the y bounds are
    /// pulled inward to whole rows: lowestY 1.3 and highestY 5.7 accept rows 2 through 5.
    /// </summary>
    public bool IsHexagonInsideBlock(HexCoord hexCoord) 
    {
        var gridLeftTop = _blockCachedHexBoundaries[(int)GlobalVariables.HexAngle.Top];
        var gridLeftBottom = _blockCachedHexBoundaries[(int)GlobalVariables.HexAngle.LeftTop];

        var gridRightBottom = _blockCachedHexBoundaries[(int)GlobalVariables.HexAngle.Bottom];

        var isHexagonXInsideBlock = hexCoord.hx >= gridLeftBottom.hx && hexCoord.hx <= gridRightBottom.hx;
        if (!isHexagonXInsideBlock)
        {
            return false;
        }

        var yDiffInRightGrid = (gridRightBottom - gridLeftBottom).slope;

        var xGridSlopePoint = (hexCoord.hx - gridLeftBottom.hx) * yDiffInRightGrid;

        var lowestY = gridLeftBottom.hy + xGridSlopePoint;
        var highestY = gridLeftTop.hy + xGridSlopePoint;

        return hexCoord.hy >= Mathf.CeilToInt(lowestY) && hexCoord.hy <= Mathf.FloorToInt(highestY);
    }

    public void RegisterHexagon(Hexagon hexagon) 
    {
        // Keys are unique per block: a later hexagon with the same key is ignored, and the first
        // one stays registered.
        if (_blockHexagons.ContainsKey(hexagon.Key)) return;
        
        _blockHexagons.Add(hexagon.Key, hexagon);
    }

    public void UnregisterHexagon(Hexagon hexagon)
    {
        if (!_blockHexagons.ContainsKey(hexagon.Key)) return;
        
        _blockHexagons.Remove(hexagon.Key);
    }

    private static int GetNewBlockIndex()
    { 
        // Post-increment returns the current value, so the first block gets 0 and the next gets 1.
        return _currentBlockIndex++;
    }
}
