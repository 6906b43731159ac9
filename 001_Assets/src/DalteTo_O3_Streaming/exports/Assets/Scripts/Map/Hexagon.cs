/*
 * Component for one on-screen map cell: its coordinate, owner id (GcId), decoded HexData and
 * lazily fetched HexInfo, kept in step with pooled visuals. UpdateHexagon swaps in new data and
 * recomputes selection and highlight from HexagonSelectManager. It then re-renders terrain, land
 * status objects and flag only when their inputs changed, passing the old data so outdated objects
 * go back to MapRenderer. DestroyHexagon returns every visual, clears all state and hands the
 * component to HexagonFactory for reuse.
 */
using UnityEngine;
using UniRx.Async;
using System.Collections.Generic;

public class Hexagon : MonoBehaviour {
  /// <summary>
  /// Both maps are keyed by land status key, and RemoveLandStatusKey removes an entry from both.
  /// </summary>
  private readonly Dictionary<string, GameObject> _allLandStatusObjects = new Dictionary<string, GameObject> ();
  private readonly Dictionary<string, Bounds> _allLandStatusBounds = new Dictionary<string, Bounds> ();

  public const string WildGcId = "0";
  public const float MaxBaseHeight = 0.4f;
  public const float MinBaseHeight = 0f;

  private GameObject _landMarkObject;
  private Fighting _fighting;
  private User _owner;

  // Start is called before the first frame update
  void Start () {
    // Found once in Start. The Fighting property hands it out only while HexData reports fighting.
    _fighting = GetComponentInChildren<Fighting> ();
  }

  public Hexagon () {
    TerrainBounds = new Bounds ();
  }

  public static bool operator == (Hexagon ha, Hexagon hb) {
    // True for the same reference, or for two non-null hexagons with approximately equal
    // coordinates. Only ReferenceEquals is used, so a destroyed component still compares unequal
    // to null here.
    return ReferenceEquals (ha, hb) ||
      (!ReferenceEquals (ha, null) && !ReferenceEquals (hb, null) && ha.HexCoord != null && ha.HexCoord.EqualTo (hb.HexCoord));
  }

  public static bool operator != (Hexagon ha, Hexagon hb) {
    return !(ha == hb);
  }

  public HexCoord HexCoord { get; set; }
  public PixCoord PixCoord => HexCoord?.ToPix ();
  public float BaseHeight { get; set; }
  public string GcId { get; set; }
  public HexData HexData { get; set; }
  public HexInfo HexInfo { get; set; }

  // HexData
  public Terrain Terrain => HexData.terrain;
  public bool IsExplosionLand => HexData.terrain.kind == "team" && HexData.terrain.name == "explosion";
  public bool IsSelf => HexData.isMine;
  public bool IsWild => HexData.isWild;

  // status
  public bool IsReset { get; private set; }
  public bool IsSelected { get; private set; }
  public bool IsHighlighted { get; private set; }

  // Terrain
  public GameObject TerrainObject { get; set; }
  public Bounds TerrainBounds { get; set; }
  // we set a fixed terrain height, so it will be easier to set and calculate the height above the terrain
  public float TerrainHeight => TerrainBounds.extents.y;

  public GameObject GetLandStatusObject (string landStatusKey) {
    GameObject obj;
    _allLandStatusObjects.TryGetValue (landStatusKey, out obj);
    return obj;
  }
  public void SetOrAddLandStatusObject (string landStatusKey, GameObject landStatusObject) {
    if (_allLandStatusObjects.ContainsKey (landStatusKey)) {
      _allLandStatusObjects[landStatusKey] = landStatusObject;
      return;
    }
    _allLandStatusObjects.Add (landStatusKey, landStatusObject);
  }

  public void SetOrAddLandStatusBounds (string landStatusKey, Bounds landStatusBounds) {
    if (_allLandStatusBounds.ContainsKey(landStatusKey)) {
      _allLandStatusBounds[landStatusKey] = landStatusBounds;
      return;
    }
    _allLandStatusBounds.Add(landStatusKey, landStatusBounds);
  }

  // we set a fixed scale of statusObject, so it will be easier to set and calculate the height without the status above it
  // and if there is no fighting status on the hexagon, this property will return the bounds extent of the highest object
  // but if there is a fighting status, it will return the bounds extent of fighting statusObject
  public float LandStatusHeight {
    get {
      float maxExtentY = 0f;
      // Returns 0 when no bounds have been recorded.
      if (_allLandStatusBounds.ContainsKey ("land_status_fighting")) {
        return _allLandStatusBounds["land_status_fighting"].extents.y;
      }
      foreach (Bounds value in _allLandStatusBounds.Values) {
        if (value.extents.y > maxExtentY) {
          maxExtentY = value.extents.y;
        }
      }
      return maxExtentY;
    }
  }

  public Fighting Fighting {
    get {
      if (!HexData.isFighting) {
        return null;
      }

      return _fighting;
    }
  }

  public GameObject LandFlagObject { get; set; }

  /// <summary>
  /// Truncated to ints by HexCoord.key, so HexCoord must be set.
  /// </summary>
  public (int x, int y) Key => HexCoord.key;

  public void UpdateHexagon (string gcId, HexData hexData) {
    // The old values are kept so the change checks can compare against them and so the renderers
    // can recycle the objects built for the old data.
    var oldGcId = GcId;
    var oldHexData = HexData;
    GcId = gcId;
    HexData = hexData;

    // This must run before the render steps, because RenderLandFlag and AdjustHeight read
    // IsHighlighted. It also reads HexData through IsWild, so HexData must not be null here.
    RefreshStatus ();

    if (IsTerrainNeedUpdate (oldGcId, gcId, oldHexData, hexData)) {
      RenderTerrain (oldHexData);
      AdjustHeight ();
    }
    if (IsLandStatusNeedUpdate (oldGcId, gcId, oldHexData, hexData)) {
      RenderLandStatus (oldHexData);
    }
    if (IsLandFlagNeedUpdate (oldGcId, gcId, oldHexData, hexData)) {
      RenderLandFlag ();
    }

    if (IsSelected) {
      // Fire-and-forget, so the selection display picks up the new data without blocking this
      // update.
      Singleton<HexagonSelectManager>.Instance.Refresh ().Forget ();
    }

    IsReset = false;
  }

  /// <summary>
  /// Nothing is drawn without new terrain, and first terrain always draws. After that, only an
  /// owner change or a different terrain id triggers a redraw.
  /// </summary>
  private static bool IsTerrainNeedUpdate (string oldGcId, string newGcId, HexData oldHexData, HexData newHexData) {
    if (newHexData?.terrain == null) {
      return false;
    }

    if (oldHexData?.terrain == null) {
      return true;
    }

    return oldGcId != newGcId || oldHexData.terrain.id != newHexData.terrain.id;
  }

  private static bool IsLandStatusNeedUpdate (string oldGcId, string newGcId, HexData oldHexData, HexData newHexData) {
    if (newHexData == null) {
      return false;
    }

    if (oldHexData == null) {
      return true;
    }

    // Only these three flags and the owner are compared. A change in protection tier, monster
    // count or the mine bit alone leaves the status objects as they are.
    var fighting = oldHexData.isFighting != newHexData.isFighting;
    var protecting = oldHexData.isProtected != newHexData.isProtected;
    var constructing = oldHexData.isConstructing != newHexData.isConstructing;

    return oldGcId != newGcId || fighting || protecting || constructing;
  }

  /// <summary>
  /// The flag depends only on ownership, so it is rebuilt only on first data or an owner change.
  /// </summary>
  private static bool IsLandFlagNeedUpdate (string oldGcId, string newGcId, HexData oldHexData, HexData newHexData) {
    if (newHexData == null) {
      return false;
    }

    if (oldHexData == null) {
      return true;
    }

    return oldGcId != newGcId;
  }

  public void DestroyHexagon () {
    // Order matters here: Terrain reads HexData, and the stored objects must be handed back before
    // ResetHexagon drops the references to them.
    Singleton<MapRenderer>.Instance.RecycleTerrain (Terrain, TerrainObject);

    foreach (var kv in _allLandStatusObjects) {
      Singleton<MapRenderer>.Instance.RecycleLandStatus (kv.Key, kv.Value);
    }

    if (LandFlagObject != null) {
      Singleton<MapRenderer>.Instance.RecycleLandFlag (LandFlagObject);
    }

    if (IsSelected) {
      Singleton<HexagonSelectManager>.Instance.ResetSelectedHexagon ();
    }
    ResetHexagon ();
    Singleton<HexagonFactory>.Instance.RecycleHexagon (this);
    IsReset = true;
  }

  public void RefreshStatus () {
    var selectedHexCoord = Singleton<HexagonSelectManager>.Instance.SelectedHexCoord;
    IsSelected = selectedHexCoord != null && selectedHexCoord.EqualTo (HexCoord);
    IsHighlighted = !IsWild && Singleton<HexagonSelectManager>.Instance.HighlightedGcId == GcId;
    IsReset = false;
  }

  // Terrain
  public void RenderTerrain (HexData oldHexData = null) {
    if (oldHexData != null) {
      // The old object is recycled under the old terrain, since the new terrain may differ.
      Singleton<MapRenderer>.Instance.RecycleTerrain (oldHexData.terrain, TerrainObject);
      TerrainObject = null;
    }
    TerrainBounds = new Bounds ();
    Singleton<MapRenderer>.Instance.RenderTerrain (this);
  }

  // LandStatus
  public void RenderLandStatus (HexData oldHexData = null) {
    var newLandStatusKeys = HexData.landStatusKeys;
    if (oldHexData != null) {
      var oldLandStatusKeys = oldHexData.landStatusKeys;
      // Afterwards, oldLandStatusKeys holds only the keys the new data dropped. For example, old
      // {fighting, protected} and new {protected} leave {fighting}, which is recycled and
      // forgotten below.
      foreach (var originKeys in newLandStatusKeys) {
        if (oldLandStatusKeys.Contains (originKeys)) {
          oldLandStatusKeys.Remove (originKeys);
        }
      }
      foreach (var status in oldLandStatusKeys) {
        Singleton<MapRenderer>.Instance.RecycleLandStatus (status, GetLandStatusObject (status));
        RemoveLandStatusKey (status);
      }
    }

    // Passes the full new key list, including keys already on screen.
    Singleton<MapRenderer>.Instance.RenderLandStatus (this, newLandStatusKeys.ToArray ());
    UpdateLandStatusVisibility ();
  }

  public void RenderLandFlag () {
    if (LandFlagObject != null) {
      // An existing flag goes back to the pool when the cell is wild or no longer highlighted.
      if (IsWild || !IsHighlighted) {
        Singleton<MapRenderer>.Instance.RecycleLandFlag (LandFlagObject);
        LandFlagObject = null;
        return;
      }
    }

    // A highlighted cell gets a flag if it has none, and the flag is then set for self or another
    // owner.
    if (IsHighlighted) {
      if (LandFlagObject == null) {
        Singleton<MapRenderer>.Instance.RenderLandFlag (this);
      }
      UpdateLandFlag ();
    }
  }

  /// <summary>
  /// Highlighted cells rise to MaxBaseHeight (0.4) and the rest sit at 0. BaseHeight records the
  /// level chosen.
  /// </summary>
  public void AdjustHeight () {
    if (IsHighlighted) {
      BaseHeight = MaxBaseHeight;
      SetHeight (MaxBaseHeight);
    } else {
      BaseHeight = MinBaseHeight;
      SetHeight (MinBaseHeight);
    }
  }

  public async UniTask SelectHexagon () {
    // Set before the await, so IsSelected is already true while the info request is pending.
    IsSelected = true;

    if (HexInfo == null) {
      HexInfo = new HexInfo ();
    }
    // HexInfo is created once and reused, so its in-flight guard holds across repeated selections.
    await HexInfo.Refresh (HexCoord);
  }

  public void DeselectHexagon () {
    IsSelected = false;
  }

  public void HighlightAllowPlace () {
    Singleton<HexagonEffectManager>.Instance.ToggleMarkHexagon (this, true);
  }

  public async UniTask HighlightHexagon () {
    // Repeat calls are ignored. The flag is updated before the move animation starts.
    if (IsHighlighted) return;

    IsHighlighted = true;
    RenderLandFlag ();
    await Singleton<HexagonEffectManager>.Instance.MoveHexagon (this, true);
  }

  public async UniTask UnhighlightHexagon () {
    if (!IsHighlighted) return;

    IsHighlighted = false;
    RenderLandFlag ();
    await Singleton<HexagonEffectManager>.Instance.MoveHexagon (this, false);
  }

  /// <summary>
  /// The hexagon owns the mark: a previous mark is destroyed here, and UnmarkHexagon destroys the
  /// current one.
  /// </summary>
  public void MarkHexagon (GameObject landMarkObject) {
    if (_landMarkObject != null)
      UnmarkHexagon ();
    _landMarkObject = landMarkObject;
  }

  public void UnmarkHexagon () {
    if (_landMarkObject == null)
      return;

    Destroy (_landMarkObject);
    _landMarkObject = null;
  }

  public void SetHeight (float height) {
    if (transform == null) return;

    var pos = transform.position;
    // Height is the z axis; x and y keep the map position.
    pos.z = height;
    transform.position = pos;
  }

  private void ResetHexagon () {
    HexCoord = null;
    BaseHeight = MinBaseHeight;
    // Uses a value distinct from WildGcId.
    GcId = "-1";
    HexData = null;
    HexInfo = null;
    IsSelected = false;
    IsHighlighted = false;
    TerrainObject = null;
    TerrainBounds = new Bounds ();
    _allLandStatusBounds.Clear ();
    _allLandStatusObjects.Clear ();
    LandFlagObject = null;
  }

  private void RemoveLandStatusKey (string landStatusKey) {
    if (_allLandStatusObjects.ContainsKey (landStatusKey)) {
      _allLandStatusObjects.Remove(landStatusKey);
    }
    if (_allLandStatusBounds.ContainsKey (landStatusKey)) {
      _allLandStatusBounds.Remove(landStatusKey);
    }
  }

  private void UpdateLandStatusVisibility () {
    GameObject fightingObject = GetLandStatusObject ("land_status_fighting");
    GameObject constructingObject = GetLandStatusObject ("land_status_constructing");
    // When both objects exist, only fighting stays visible. The other branches hide nothing.
    if (fightingObject != null && constructingObject != null) {
      fightingObject.SetActive (true);
      constructingObject.SetActive (false);
    } else if (fightingObject != null) {
      fightingObject.SetActive (true);
    } else if (constructingObject != null) {
      constructingObject.SetActive (true);
    }
  }

  private void UpdateLandFlag () {
    if (LandFlagObject == null)
      return;
    // The flag object must carry a BannerFlag component. Own land gets SetToMe and other land
    // SetToOther.
    var bannerFlag = LandFlagObject.GetComponent<BannerFlag> ();
    if (IsSelf) {
      bannerFlag.SetToMe ();
      return;
    }
    bannerFlag.SetToOther ();
  }

  /// <summary>
  /// XORs the truncated coordinates, so (3, 5) gives 6. HexCoord must be set.
  /// </summary>
  public override int GetHashCode () => (int) HexCoord.hx ^ (int) HexCoord.hy;
  public override bool Equals (object obj) => obj is Hexagon other && Equals (other);
  public bool Equals (Hexagon other) => this == other;

  public async UniTask RefreshOwner () {
    // Needs HexInfo, so call it after SelectHexagon has loaded the info. GetOwner returns null
    // until this completes.
    var user = await Singleton<UserManager>.Instance.GetUserByGcId (HexInfo.owner_gcid);
    _owner = user;
  }

  public User GetOwner () {
    return _owner;
  }
}
