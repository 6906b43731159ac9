/*
 * Builds and removes the visuals of map hexes: terrain models, land-status markers, flags and
 * ocean tiles. Each Render method first tries to take a pooled object from its GameObjectRecycler
 * and falls back to instantiating a prefab. It then parents the object under the hexagon and
 * resets its local transform, so the object sits at the hex origin. Terrain prefabs are loaded
 * from Resources under MapResourceRoot and cached per path. Bounds are cached per terrain or
 * status name, so the first object measured for a name sets the bounds used for all later ones.
 * The matching Recycle methods return objects to the pools, or destroy them when there is no pool
 * or the pool refuses them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valderix;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// 地图渲染类
/// </summary>
public class MapRenderer : Singleton<MapRenderer>
{
    private const string MapResourceRoot = "Prefabs/Lands";

    /// <summary>
    /// Terrain paths (kind/name) that get special handling. A value of 1 means the terrain's own
    /// prefab is added as an extra child on top of the base land in GetSpecialLandObject, and 0
    /// means no extra object. Any listed key also qualifies for the colorized and contest
    /// substitutions in GetLandPrefab.
    /// </summary>
    private static readonly Dictionary<string, int> SpecialRuleList = new Dictionary<string, int>
    {
        {"grass/grass", 0},
        {"sand/sand", 0},
        {"team/base", 0},
        {"team/explosion", 1},
        {"special/castle", 1}, //上古遗迹
        {"special/fort", 1},   //要塞
        {"special/pillbox", 1} //地堡
    };

    /// <summary>
    /// Z position given to every ocean tile and passed on to OceanGrid.Initialize.
    /// </summary>
    [SerializeField] public float oceanHeight = 0.12f;
    /// <summary>
    /// Fallback land models used when no prefab exists for a terrain path. The random pick in
    /// GetLandPrefab starts at index 1, so element 0 is not chosen there.
    /// </summary>
    [SerializeField] public GameObject[] defaultPrefabs;

    [SerializeField] public GameObjectRecycler terrainRecycler;

    [SerializeField] public GameObject landStatusFightingPrefab;
    [SerializeField] public GameObject landStatusConstructingPrefab;
    [SerializeField] public GameObject landStatusProtectedPrefab;
    [SerializeField] public GameObject landStatusGoldProtectedPrefab;
    [SerializeField] public GameObject landStatusDiamondProtectedPrefab;
    [SerializeField] public GameObject landStatusAngelProtectedPrefab;
    [SerializeField] public GameObjectRecycler landStatusRecycler;

    [SerializeField] public GameObject landFlagPrefab;
    [SerializeField] public GameObjectRecycler landFlagRecycler;

    [SerializeField] public GameObject oceanContainer;
    [SerializeField] public GameObject oceanPrefab;


    /// <summary>
    /// Caches Resources.LoadAll results by full resource path, so each folder is loaded once per
    /// renderer.
    /// </summary>
    private readonly Dictionary<string, Transform[]> _preloadTerrainPrefabs = new Dictionary<string, Transform[]>();
    /// <summary>
    /// Keyed by terrain name only and measured from the first instance rendered for that name.
    /// </summary>
    private readonly Dictionary<string, Bounds> _allTerrainBounds = new Dictionary<string, Bounds>();
    private readonly Dictionary<string, Bounds> _allLandStatusBounds = new Dictionary<string, Bounds>();


    /// <summary>
    /// Gives a hexagon its terrain model and stores it in TerrainObject. The stored value is null
    /// for ocean hexes or when no model could be found.
    /// </summary>
    public void RenderTerrain(Hexagon hexagon)
    {
        GameObject land = null;
        if (hexagon.Terrain.terrainName != "ocean")
        {
            if (terrainRecycler != null)
            {
                // Pooled objects are keyed by terrain key and reused as they are. Color and bounds
                // are still applied below.
                land = terrainRecycler.AcquireGameObject(hexagon.Terrain.key);
            }

            // Only a freshly instantiated land gets the special overlay child here. A pooled
            // object receives no new overlay.
            if (land == null)
            {
                var landPrefab = GetLandPrefab(hexagon.HexData);
                if (landPrefab != null)
                {
                    land = Instantiate(landPrefab);
                }

                var item = GetSpecialLandObject(
                    hexagon.HexData.terrain.kind + "/" + hexagon.HexData.terrain.terrainName);
                if (item != null && land != null)
                {
                    // The overlay becomes a child of the land object, so it moves, recycles and is
                    // destroyed together with it.
                    Instantiate(item, land.transform, true);
                }
            }

            if (land != null)
            {
                SetTerrainColor(hexagon.HexData.cellId, land);
                // Bounds are measured before the land is moved under the hexagon.
                var terrainBounds = GetTerrainBounds(hexagon.Terrain.terrainName, land);
                hexagon.TerrainBounds = terrainBounds;
                // Parenting comes before the reset, so the zeroed local transform places the land
                // at the hexagon's origin.
                land.transform.parent = hexagon.gameObject.transform;
                ResetGameObjectTransform(land);
            }
        }

        hexagon.TerrainObject = land;
    }

    /// <summary>
    /// In contest courses terrain is destroyed instead of pooled. Otherwise the object is destroyed
    /// when there is no recycler or the recycler refuses it.
    /// </summary>
    public void RecycleTerrain(Terrain terrain, GameObject terrainObject)
    {
        if (terrainObject == null) return;

        if (Singleton<CourseManager>.Instance.CurrentCourse.IsContest)
        {
            Destroy(terrainObject);
            return;
        }

        if (terrainRecycler == null || !terrainRecycler.RecycleGameObject(terrain.key,
            terrainObject))
        {
            Destroy(terrainObject);
        }
    }


    /// <summary>
    /// For each status key, any object the hexagon already holds under that key is released first,
    /// and a pooled or new one takes its place. Keys with no pooled object and no matching prefab
    /// are skipped.
    /// </summary>
    public void RenderLandStatus(Hexagon hexagon, IEnumerable<string> landStatusKeys)
    {
        foreach (var landStatusKey in landStatusKeys)
        {
            RecycleLandStatus(landStatusKey, hexagon.GetLandStatusObject(landStatusKey));
            var landStatusGameObject = AcquireLandStatusGameObject(landStatusKey);
            if (landStatusGameObject == null)
            {
                var landStatusPrefab = GetLandStatusPrefab(landStatusKey);
                if (landStatusPrefab != null)
                {
                    landStatusGameObject = Instantiate(landStatusPrefab);
                }
            }

            if (landStatusGameObject == null)
            {
                continue;
            }

            hexagon.SetOrAddLandStatusObject(landStatusKey, landStatusGameObject);
            var landStatusBounds = GetLandStatusBounds(landStatusKey, landStatusGameObject);
            hexagon.SetOrAddLandStatusBounds(landStatusKey, landStatusBounds);
            landStatusGameObject.transform.parent = hexagon.gameObject.transform;
            ResetGameObjectTransform(landStatusGameObject);
        }

        // While the hex is constructing, its terrain model is destroyed outright rather than
        // recycled.
        if (hexagon.HexData.isConstructing)
        {
            Destroy(hexagon.TerrainObject);
        }
    }

    public void RecycleLandStatus(string landStatusKey, GameObject landStatusObject)
    {
        if (landStatusObject == null) return;

        if (landStatusRecycler == null || !landStatusRecycler.RecycleGameObject(landStatusKey,
            landStatusObject))
        {
            Destroy(landStatusObject);
        }
    }


    /// <summary>
    /// Flags are pooled under the prefab's name, so all flags share one pool key.
    /// </summary>
    public void RenderLandFlag(Hexagon hexagon)
    {
        var landFlag = landFlagRecycler.AcquireGameObject(landFlagPrefab.name);
        if (landFlag == null)
        {
            landFlag = Instantiate(landFlagPrefab);
        }

        hexagon.LandFlagObject = landFlag;
        landFlag.transform.parent = hexagon.transform;
        ResetGameObjectTransform(landFlag);
    }

    /// <summary>
    /// Unlike the terrain and status paths, this does not check landFlagRecycler for null.
    /// </summary>
    public void RecycleLandFlag(GameObject landFlagObject)
    {
        if (!landFlagRecycler.RecycleGameObject(landFlagPrefab.name, landFlagObject))
        {
            Destroy(landFlagObject);
        }
    }



    /// <summary>
    /// Ocean tiles are always instantiated, not pooled. The grid coordinate times oceanGridDistance
    /// gives the world x/y, e.g. coordinate (2,-1) with spacing d lands at (2d, -d, oceanHeight).
    /// </summary>
    public OceanGrid RenderOceanGrid(PixCoord gridCoord)
    {
        Vector3 pos = gridCoord * MapUtils.MapSetting.oceanGridDistance;
        pos.z = oceanHeight;
        var oceanGridObject = Instantiate(oceanPrefab, pos, oceanPrefab.transform.rotation);

        if (oceanContainer != null)
        {
            oceanGridObject.transform.parent = oceanContainer.transform;
        }

        var oceanGrid = oceanGridObject.GetComponent<OceanGrid>();
        oceanGrid.Initialize(gridCoord, oceanHeight);

        return oceanGrid;
    }

    /// <summary>
    /// Tints the land by cell id when it has a ChangeColor component, and otherwise leaves it
    /// unchanged.
    /// </summary>
    private static void SetTerrainColor(int cellId, GameObject land)
    {
        var changeColor = land.GetComponent<ChangeColor>();
        if (changeColor == null) return;
        changeColor.UpdateColor(cellId);
    }

    /// <summary>
    /// Returns the cached bounds for the terrain name and measures the given object only on first
    /// use.
    /// </summary>
    private Bounds GetTerrainBounds(string terrainName, GameObject land)
    {
        if (_allTerrainBounds.TryGetValue(terrainName, out var cachedBounds))
        {
            return cachedBounds;
        }

        var bounds = CalcObjectBounds(land);
        _allTerrainBounds.Add(terrainName, bounds);
        return bounds;
    }

    private Bounds GetLandStatusBounds(string landStatusName, GameObject landStatusGo)
    {
        if (_allLandStatusBounds.TryGetValue(landStatusName, out var cachedLandStatusBounds))
        {
            return cachedLandStatusBounds;
        }

        var bounds = CalcObjectBounds(landStatusGo);
        _allLandStatusBounds.Add(landStatusName, bounds);
        return bounds;
    }

    /// <summary>
    /// Centers a zero-size box at the average of the renderer centers, ignoring renderers on
    /// particle-system objects. It then grows the box to contain each of those renderers. Renderer
    /// bounds are in world space, so where the object sits when it is measured affects the result.
    /// </summary>
    private static Bounds CalcObjectBounds(GameObject go)
    {
        var center = Vector3.zero;
        var bounds = new Bounds(center, Vector3.zero);
        var renderers = go.GetComponentsInChildren<Renderer>();
        // An object with no renderers yields an empty box at the origin.
        if (renderers.Length == 0) return bounds;

        var rs = renderers.Where(r => r.gameObject.GetComponent<ParticleSystem>() == null).ToArray();
        center = rs.Aggregate(center,
            (Vector3 current, Renderer renderer) => current + renderer.bounds.center);
        center /= rs.Length;
        bounds.center = center;

        foreach (var r in rs)
        {
            bounds.Encapsulate(r.bounds);
        }

        return bounds;
    }

    private static void ResetGameObjectTransform(GameObject go)
    {
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Chooses the land prefab for a hex. The asset path is kind/name, or the celebration theme's
    /// mapping when a theme is set. Listed special terrains are swapped for the folder of the first
    /// SpecialRuleList entry when colorizing is on or in contests.
    /// </summary>
    private GameObject GetLandPrefab(HexData data)
    {
        var terrain = data.terrain;
        var isSpecialColorize = false;

        var celebrationTheme = Singleton<CourseManager>.Instance.CurrentCourse.parameter.Config.CelebrationTheme;
        var terrainAssetPath = string.IsNullOrEmpty(celebrationTheme)
            ? terrain.kind + "/" + terrain.terrainName
            : CelebrationThemes.GetThemeTerrain(celebrationTheme, terrain.kind, terrain.terrainName);
        //特殊地形变色处理： 地堡，城堡，要塞
        if (SpecialRuleList.ContainsKey(terrain.kind + "/" + terrain.terrainName) &&
            Singleton<CourseManager>.Instance.CurrentCourse.parameter.Config.IsTerrainColorized)
        {
            terrainAssetPath = SpecialRuleList.ElementAt(0).Key;
            isSpecialColorize = true;
        }

        var terrainAssetPathWithRoot = FileUtil.JoinPath(MapResourceRoot, terrainAssetPath);
        var prefabs = GetLandPrefabs(terrainAssetPathWithRoot);
        if (isSpecialColorize)
        {
            // Cell ids beyond the prefab count are folded into 3..12, and the result is written
            // back to the hex data. E.g. cellId 15 with 12 prefabs gives (15-3)%10+3 = 5, which
            // selects prefabs[4]. Ids below 3 use prefabs[1].
            if (data.cellId > prefabs.Length) data.cellId = (data.cellId - 3) % 10 + 3;
            return data.cellId >= 3 ? prefabs[data.cellId - 1].gameObject : prefabs[1].gameObject;
        }

        if (SpecialRuleList.ContainsKey(terrain.kind + "/" + terrain.terrainName) &&
            Singleton<CourseManager>.Instance.CurrentCourse.IsContest)
        {
            terrainAssetPath = SpecialRuleList.ElementAt(0).Key;
            var terrainAssetPathWithRoot2 = FileUtil.JoinPath(MapResourceRoot, terrainAssetPath);
            return GetLandPrefabs(terrainAssetPathWithRoot2)[0].gameObject;
        }

        // The folder of the first SpecialRuleList entry uses its first prefab rather than a random
        // one.
        if (terrainAssetPathWithRoot.EndsWith(SpecialRuleList.ElementAt(0).Key))
        {
            return prefabs[0].gameObject;
        }

        // Other folders pick a random variant, so the same hex can look different each time it is
        // built from scratch.
        if (prefabs.Length > 0)
        {
            return prefabs[Random.Range(0, prefabs.Length)].gameObject;
        }

        // When no prefabs are found, non-ocean terrain gets a random default model with index 0
        // excluded, and ocean gets null.
        return terrain.terrainName != "ocean" ? defaultPrefabs[Random.Range(1, defaultPrefabs.Length)] : null;
    }

    /// <summary>
    /// Returns the overlay for terrains marked 1 in SpecialRuleList, which is the first prefab in
    /// that terrain's resource folder. Every other path gets null.
    /// </summary>
    private GameObject GetSpecialLandObject(string terrainPath)
    {
        //获取战争奥秘地
        if (!SpecialRuleList.ContainsKey(terrainPath))
        {
            return null;
        }

        if (SpecialRuleList[terrainPath] == 0)
        {
            return null;
        }

        var terrainAssetPathWithRoot = FileUtil.JoinPath(MapResourceRoot, terrainPath);
        return GetLandPrefabs(terrainAssetPathWithRoot)[0].gameObject;
    }

    /// <summary>
    /// LoadAll returns every Transform under the path. An empty array is cached too, so a missing
    /// folder is not loaded again.
    /// </summary>
    private Transform[] GetLandPrefabs(string prefabName)
    {
        if (_preloadTerrainPrefabs.TryGetValue(prefabName, out var prefabs))
        {
            return prefabs;
        }

        var prefabAll = Resources.LoadAll<Transform>(prefabName);
        _preloadTerrainPrefabs.Add(prefabName, prefabAll);
        return prefabAll;
    }

    /// <summary>
    /// Maps status keys to inspector prefabs. An unrecognized key returns null, which
    /// RenderLandStatus treats as nothing to show.
    /// </summary>
    private GameObject GetLandStatusPrefab(string landStatusKey)
    {
        switch (landStatusKey)
        {
            case "land_status_fighting":
                return landStatusFightingPrefab;
            case "land_status_constructing":
                return landStatusConstructingPrefab;
            case "land_status_protected":
                return landStatusProtectedPrefab;
            case "land_status_golden_protected":
                return landStatusGoldProtectedPrefab;
            case "land_status_diamond_protected":
                return landStatusDiamondProtectedPrefab;
            case "land_status_angel_protected":
                return landStatusAngelProtectedPrefab;
            default:
                return null;
        }
    }

    /// <summary>
    /// With no status recycler, every status object is freshly instantiated.
    /// </summary>
    private GameObject AcquireLandStatusGameObject(string landStatusKey)
    {
        if (landStatusRecycler == null) return null;
        return landStatusRecycler.AcquireGameObject(landStatusKey);
    }
}
