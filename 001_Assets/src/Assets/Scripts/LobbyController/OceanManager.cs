/*
 * Keeps ocean tiles covering the camera view. On every view change, the boundary points are
 * converted to ocean-grid coordinates and a tile is created for each missing cell in the new
 * rectangle. Tiles from the previous rectangle that fall outside the new one are then destroyed.
 * Elements 1 and 2 of each bounds array are read as the minimum and maximum corners. Tiles are
 * tracked by integer cell, so no cell gets two tiles.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 海洋管理器
/// </summary>
public class OceanManager : MonoBehaviour
{
    private PixCoord[] _currOceanGridBounds;
    private PixCoord[] _prevOceanGridBounds;
    /// <summary>
    /// Keyed by integer cell coordinates, with at most one registered tile per cell.
    /// </summary>
    private readonly Dictionary<(int x, int y), OceanGrid> _allOceanGrids = new Dictionary<(int x, int y), OceanGrid>();

    /// <summary>
    /// Subscribing here and unsubscribing in OnDestroy ties the static event handler to this
    /// object's lifetime.
    /// </summary>
    private void Awake()
    {
        AddListeners();
    }

    private void OnDestroy()
    {
        RemoveListeners();
    }

    private void AddListeners()
    {
        CameraView.ViewChangeAsync += CameraViewChange;
    }


    private void RemoveListeners()
    {
        CameraView.ViewChangeAsync -= CameraViewChange;
    }

    private void CameraViewChange(PixCoord[] viewBoundaries)
    {
        UpdateOceanGridBounds(CalcOceanGridBounds(viewBoundaries));
        UpdateOceanGrid();
    }

    /// <summary>
    /// Divides each world boundary point by the tile spacing before rounding, e.g. x 7.4 with
    /// spacing 2 gives 3.7.
    /// </summary>
    private static PixCoord[] CalcOceanGridBounds(IEnumerable<PixCoord> viewBoundaries)
    {
        return viewBoundaries.Select(b => (b / MapUtils.MapSetting.oceanGridDistance).round).ToArray();
    }

    /// <summary>
    /// Moves the current bounds to previous, so removal compares the last two views.
    /// </summary>
    private void UpdateOceanGridBounds(PixCoord[] oceanGridBounds)
    {
        _prevOceanGridBounds = _currOceanGridBounds;
        _currOceanGridBounds = oceanGridBounds;
    }

    private void UpdateOceanGrid()
    {
        var xMin = (int) _currOceanGridBounds[1].x;
        var xMax = (int) _currOceanGridBounds[2].x;
        var yMin = (int) _currOceanGridBounds[1].y;
        var yMax = (int) _currOceanGridBounds[2].y;

        for (var i = xMin; i <= xMax; i++)
        {
            for (var j = yMin; j <= yMax; j++)
            {
                var pixCoord = new PixCoord(i, j);
                // An unknown cell yields null, which fails this check, so a tile is rendered and
                // registered for it.
                if (!GetOceanGrid(pixCoord))
                {
                    RegisterOceanGrid(pixCoord, Singleton<MapRenderer>.Instance.RenderOceanGrid(pixCoord));
                }
            }
        }

        CheckAndRemoveOldOceanGrids();
    }

    private void CheckAndRemoveOldOceanGrids()
    {
        // On the first view change there is no previous rectangle, so nothing is removed.
        if (_currOceanGridBounds == null || _prevOceanGridBounds == null)
        {
            return;
        }

        var xMin = (int) _prevOceanGridBounds[1].x;
        var xMax = (int) _prevOceanGridBounds[2].x;
        var yMin = (int) _prevOceanGridBounds[1].y;
        var yMax = (int) _prevOceanGridBounds[2].y;

        // E.g. previous x 0..4 and current x 2..6 destroy the tiles in columns 0 and 1 across the
        // previous y range.
        for (var i = xMin; i <= xMax; i++)
        {
            for (var j = yMin; j <= yMax; j++)
            {
                var pixCoord = new PixCoord(i, j);
                if (!IsWithinCurrentBounds(pixCoord))
                {
                    GetOceanGrid(pixCoord).Destroy();
                    UnregisterOceanGrid(pixCoord);
                }
            }
        }
    }

    private bool IsWithinCurrentBounds(PixCoord pixCoord)
    {
        var xMin = (int) _currOceanGridBounds[1].x;
        var xMax = (int) _currOceanGridBounds[2].x;
        var yMin = (int) _currOceanGridBounds[1].y;
        var yMax = (int) _currOceanGridBounds[2].y;

        return pixCoord.x >= xMin && pixCoord.x <= xMax && pixCoord.y >= yMin && pixCoord.y <= yMax;
    }

    private OceanGrid GetOceanGrid(PixCoord pixCoord)
    {
        _allOceanGrids.TryGetValue(((int) pixCoord.x, (int) pixCoord.y), out var oceanGrid);
        return oceanGrid;
    }

    private void RegisterOceanGrid(PixCoord pixCoord, OceanGrid oceanGrid)
    {
        var key = ((int) pixCoord.x, (int) pixCoord.y);
        if (_allOceanGrids.ContainsKey(key))
        {
            return;
        }

        _allOceanGrids.Add(key, oceanGrid);
    }

    private void UnregisterOceanGrid(PixCoord pixCoord)
    {
        var key = ((int) pixCoord.x, (int) pixCoord.y);
        if (!_allOceanGrids.ContainsKey(key))
        {
            return;
        }

        _allOceanGrids.Remove(key);
    }
}
