/*
 * Holds map settings fetched from the server and converts screen points, viewport points and world
 * positions into map pixel and hex coordinates. Settings flow from RefreshMapSetting through
 * UpdateMapSetting into the static MapSetting, whose cellDistance HexConvertUtils reads by
 * default. Screen and viewport points go through a ray, a plane hit, a PixCoord and a HexCoord,
 * and are rounded if asked.
 */
using Valderix;
using UnityEngine;
using UniRx.Async;

public static class MapUtils
{
    /// <summary>
    /// Cached map plane at z = 0 with normal +z.
    /// </summary>
    private static Plane _mapPlane = new Plane(Vector3.forward, new Vector3(0f, 0f, 0f));
    /// <summary>
    /// Local pixel spacing of one hex cell and of the ocean grid; every update writes these over
    /// the settings.
    /// </summary>
    private const float MapCellDistance = 1.7105f;
    private const float MapOceanGridDistance = 4.975f;
    public static MapSetting MapSetting;

    /// <summary>
    /// Requests the settings by POST and applies the JSON body.
    /// </summary>
    public static async UniTask RefreshMapSetting()
    {
        var response = await Singleton<RequestManager>.Instance.DoQueryAsync(APIMap.MapSetting(), 
            BestHTTP.HTTPMethods.Post);
        UpdateMapSetting(response.GetJsonData());
    }

    /// <summary>
    /// Server bounds are turned into hex cells with the server's distance, then back into pixels
    /// with the local cellDistance. Top, left, bottom, right, width and height end up in local
    /// units, while centerCell comes straight from the JSON cell values.
    /// </summary>
    public static void UpdateMapSetting(System.Collections.Generic.Dictionary<string, object> jsonData)
    {
        MapSetting = MapSetting.CreateFromJson(jsonData);
        MapSetting.cellDistance = MapCellDistance;
        MapSetting.oceanGridDistance = MapOceanGridDistance;
        MapSetting.centerCell = new HexCoord(MapSetting.center_cell_x, MapSetting.center_cell_y);
        MapSetting.topLeftCell = new PixCoord(MapSetting.left, MapSetting.top).ToHex(MapSetting.distance);
        MapSetting.bottomRightCell = new PixCoord(MapSetting.right, MapSetting.bottom).ToHex(MapSetting.distance);
        var topLeftPixCoord = MapSetting.topLeftCell.ToPix(MapSetting.cellDistance);
        var bottomRightPixCoord = MapSetting.bottomRightCell.ToPix(MapSetting.cellDistance);
        MapSetting.top = topLeftPixCoord.y;
        MapSetting.bottom = bottomRightPixCoord.y;
        MapSetting.left = topLeftPixCoord.x;
        MapSetting.right = bottomRightPixCoord.x;
        MapSetting.width = MapSetting.right - MapSetting.left;
        MapSetting.height = MapSetting.bottom - MapSetting.top;
    }

    /// <summary>
    /// Reruns the same derivation on the MapSetting already held, taking its current bounds and
    /// distance as input.
    /// </summary>
    public static void UpdateMapSetting()
    {
        MapSetting.cellDistance = MapCellDistance;
        MapSetting.oceanGridDistance = MapOceanGridDistance;
        MapSetting.centerCell = new HexCoord(MapSetting.center_cell_x, MapSetting.center_cell_y);
        MapSetting.topLeftCell = new PixCoord(MapSetting.left, MapSetting.top).ToHex(MapSetting.distance);
        MapSetting.bottomRightCell = new PixCoord(MapSetting.right, MapSetting.bottom).ToHex(MapSetting.distance);
        var topLeftPixCoord = MapSetting.topLeftCell.ToPix(MapSetting.cellDistance);
        var bottomRightPixCoord = MapSetting.bottomRightCell.ToPix(MapSetting.cellDistance);
        MapSetting.top = topLeftPixCoord.y;
        MapSetting.bottom = bottomRightPixCoord.y;
        MapSetting.left = topLeftPixCoord.x;
        MapSetting.right = bottomRightPixCoord.x;
        MapSetting.width = MapSetting.right - MapSetting.left;
        MapSetting.height = MapSetting.bottom - MapSetting.top;
    }

    /// <summary>
    /// A planeHeight near zero uses the cached plane, and any other height builds a plane at that
    /// z. A null camera or a ray that misses gives (0, 0), just like a real hit at the origin. The
    /// hit's z is dropped on return.
    /// </summary>
    public static Vector2 ScreenToMapCoord(Camera camera, Vector2 screenPosition, float planeHeight = 0f)
    {
        if (camera == null)
        {
            return Vector2.zero;
        }
        var ray = camera.ScreenPointToRay(screenPosition);
        float distance;
        if (Mathf.Abs(planeHeight) < 0.001f && _mapPlane.Raycast(ray, out distance))
        {
            return ray.GetPoint(distance);
        }
        var plane = new Plane(Vector3.forward, new Vector3(0f, 0f, planeHeight));
        if (plane.Raycast(ray, out distance))
        {
            return ray.GetPoint(distance);
        }
        return Vector2.zero;
    }

    public static PixCoord ScreenToMapPixCoord(Camera camera, Vector2 screenPosition)
    {
        var position = ScreenToMapCoord(camera, screenPosition);
        return new PixCoord(position); 
    }

    public static HexCoord ScreenToMapHexCoord(Camera camera, Vector2 screenPosition)
    {
        var pixCoord = ScreenToMapPixCoord(camera, screenPosition);
        return pixCoord.ToHex();
    }

    public static HexCoord ScreenToMapHexCoordRound(Camera camera, Vector2 screenPosition)
    {
        var hexCoord = ScreenToMapHexCoord(camera, screenPosition);
        return hexCoord.round;
    }
    
    /// <summary>
    /// Uses only the z = 0 plane; a null camera or a miss gives (0, 0).
    /// </summary>
    public static Vector2 ViewportToMapCoord(Camera camera, Vector2 viewportPosition)
    {
        if (camera == null)
        {
            return Vector2.zero;
        }
        var ray = camera.ViewportPointToRay(viewportPosition);
        float distance;
        if (_mapPlane.Raycast(ray, out distance))
        {
            return ray.GetPoint(distance);
        }
        return Vector2.zero;
    }

    public static PixCoord ViewportToMapPixCoord(Camera camera, Vector2 viewportPosition)
    {
        var position = ViewportToMapCoord(camera, viewportPosition);
        return new PixCoord(position);
    }

    public static HexCoord ViewportToMapHexCoord(Camera camera, Vector2 viewportPosition)
    {
        var pixCoord = ViewportToMapPixCoord(camera, viewportPosition);
        return pixCoord.ToHex();
    }
    
    public static HexCoord ViewportToMapHexCoordRound(Camera camera, Vector2 viewportPosition)
    {
        var hexCoord = ViewportToMapHexCoord(camera, viewportPosition);
        return hexCoord.round;
    }

    /// <summary>
    /// Reads the world position directly as a map pixel position, with no camera ray.
    /// </summary>
    public static HexCoord WorldToMapHexCoordRound(Vector3 worldPosition)
    {
        var hexCoord = new PixCoord(worldPosition).ToHex();
        return hexCoord.round;
    }
}
