/*
 * Keeps every loaded map hexagon in three static indexes: by owner gcId, by x then y, and by the
 * camera block it was registered in. RenewHexagonsInView creates a block from the current camera
 * bounds, evicts older blocks once the hexagon count exceeds maxHexagonNum, fetches the block's
 * columns from the server, and ParseHexagonData decodes the rows, then creates hexagons through
 * HexagonFactory or updates them in place. Registration needs CurrentBlock, so a block is made on
 * demand if none exists. Spatial queries, an A* path search over the player's own hexagons and
 * territory centre lookups all read these indexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using UniRx.Async;
using UnityEngine;

using Valderix.Exceptions;

public class HexagonManager : Singleton<HexagonManager> {
    public delegate void OnHexagonsUpdated();

    /// <summary>
    /// Raised after a non-empty parse finishes; ClearHexagons drops every subscriber.
    /// </summary>
    public static event OnHexagonsUpdated HexagonsUpdated;

    /// <summary>
    /// Eviction starts only when the count is strictly above this value, e.g. at 701 with the
    /// default 700.
    /// </summary>
    public int maxHexagonNum = 700;
    public int batchRenderCount = 60;

    /// <summary>
    /// Owner gcId to that owner's hexagons, keyed by hexagon.Key.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<(int, int), Hexagon>>
        _allHexagonsByGcId = new Dictionary<string, Dictionary<(int, int), Hexagon>>();

    /// <summary>
    /// Column to row to hexagon, with both coordinates truncated to int.
    /// </summary>
    private static readonly Dictionary<int, Dictionary<int, Hexagon>>
        _allHexagonsByXy = new Dictionary<int, Dictionary<int, Hexagon>>();

    private static readonly Dictionary<int, HexagonBlock>
        _allBlocks = new Dictionary<int, HexagonBlock>();

    /// <summary>
    /// Raised by each registration and lowered by each unregistration; HasTooManyHexagons compares
    /// it against maxHexagonNum.
    /// </summary>
    private int _hexagonCount = 0;
    private HexagonDataAttr _hexagonDataAttr;

    public HexagonBlock CurrentBlock { get; private set; }
    /// <summary>
    /// Adopted from parsed data whose first cell reports isMine; it is never cleared.
    /// </summary>
    public string SelfGcid { get; private set; }

    public Dictionary<int, Hexagon> GetHexagonsByX(int x) {
        _allHexagonsByXy.TryGetValue(x, out Dictionary<int, Hexagon> hexagons);
        return hexagons;
    }

    /// <summary>
    /// The guard returns null for a null or empty gcId, because a Dictionary lookup with a null key
    /// throws.
    /// </summary>
    public Dictionary<(int, int), Hexagon> GetHexagonsByGcId(string gcId) {
        if (string.IsNullOrEmpty(gcId)) {
            return null;
        }

        _allHexagonsByGcId.TryGetValue(gcId, out Dictionary<(int, int), Hexagon> hexagons);
        return hexagons;
    }

    /// <summary>
    /// Neighbour coordinates whose hexagon is not loaded are dropped, so the list can be shorter
    /// than the coordinate ring.
    /// </summary>
    public List<Hexagon> GetRadialNeighborHexagons(
        HexCoord center, int distance, int start = 1) {
        return HexUtils.GetRadialNeighbors(center, distance, start).Select(GetHexagon)
            .Where(h => h != null).ToList();
    }

    /// <summary>
    /// An Unknown direction from center to target yields an empty list.
    /// </summary>
    public List<Hexagon> GetRadialDirNeighborHexagons(
        HexCoord center, HexCoord target, int distance, int start = 1) {
        var hexagons = new List<Hexagon>();
        var direction = HexUtils.GetRadialHexDirection(center, target);
        if (direction != HexUtils.HexRadialDir.Unknown) {
            return GetRadialDirNeighborHexagons(center, direction, distance, start);
        }

        return hexagons;
    }

    public List<Hexagon> GetRadialDirNeighborHexagons(HexCoord center,
        HexUtils.HexRadialDir direction, int distance, int start = 1) {
        return HexUtils.GetRadialDirectionNeighbors(center, direction, distance, start).Select(h =>
            GetHexagon(h)).Where(h => h != null).ToList();
    }

    public List<Hexagon> GetRoundNeighborHexagons(
        HexCoord center, int distance, int start = 1) {
        return HexUtils.GetRoundNeighbors(center, distance, start)
            .Select(h => GetHexagon(h)).Where(h => h != null).ToList();
    }

    /// <summary>
    /// Truncates both coordinates, e.g. (3.0, 5.0) reads column 3, row 5; a missing column or row
    /// gives null.
    /// </summary>
    public Hexagon GetHexagon(HexCoord hexCoord) {
        var hexagonsByXy = GetHexagonsByX((int)hexCoord.hx);
        Hexagon hexagon = null;
        hexagonsByXy?.TryGetValue((int)hexCoord.hy, out hexagon);
        return hexagon;
    }

    /// <summary>
    /// A* search that expands only neighbours with IsSelf set; each step costs the HexCoord
    /// distance between the two hexagons, and the queue priority is cost so far plus the distance
    /// to the target.
    /// </summary>
    public Queue<Hexagon> FindPathToTarget(Hexagon startHexagon, Hexagon targetHexagon) {
        var unexplored = new Priority_Queue.SimplePriorityQueue<Hexagon, float>();
        unexplored.Enqueue(startHexagon, 0);

        var path = new Queue<Hexagon>();
        var cameFrom = new Dictionary<(int, int), Hexagon> {
            { startHexagon.Key, null },
        };
        var costSoFar = new Dictionary<(int, int), float> {
            { startHexagon.Key, 0 },
        };

        while (unexplored.Count > 0) {
            var current = unexplored.Dequeue();
            if (current == targetHexagon) {
                break;
            }

            foreach (var next in GetRadialNeighborHexagons(current.HexCoord, 1).Where(h => h.IsSelf)
                .ToList()) {
                var newCost = costSoFar[current.Key] + HexCoord.Distance(current.HexCoord, next.HexCoord);
                // A neighbour that already has a cost is revisited only when the new cost is
                // strictly lower.
                if (costSoFar.ContainsKey(next.Key) && !(newCost < costSoFar[next.Key])) continue;
                costSoFar[next.Key] = newCost;
                var priority = (float)(newCost + HexCoord.Distance(next.HexCoord, targetHexagon.HexCoord));
                unexplored.Enqueue(next, priority);
                if (cameFrom.ContainsKey(next.Key)) {
                    cameFrom[next.Key] = current;
                } else {
                    cameFrom.Add(next.Key, current);
                }
            }
        }

        {
            // Walks cameFrom back from the target; the start's entry is null, which ends the walk,
            // and an unreached target has no entry, so the path stays empty.
            var current = targetHexagon;
            while (current != null) {
                if (cameFrom.ContainsKey(current.Key)) {
                    path.Enqueue(current);
                }
                current = cameFrom.ContainsKey(current.Key) ? cameFrom[current.Key] : null;
            }
        }


        // The walk collects hexagons target first, so reversing gives a queue from the start
        // hexagon, included, to the target.
        return new Queue<Hexagon>(path.Reverse());
    }

    /// <summary>
    /// Returns the first loaded neighbour without IsSelf found around any of the owner's hexagons,
    /// in dictionary order, or null if there is none.
    /// </summary>
    public Hexagon GetNearAttackableHexagon(string gcId) {
        var hexes = GetHexagonsByGcId(gcId);
        if (hexes == null || hexes.Count == 0) {
            return null;
        }

        var hexList = hexes.Values.ToList();
        Hexagon returnHexagon = null;

        foreach (var hexagon in hexList) {
            returnHexagon = hexagon.HexCoord.Neighbors().Select(GetHexagon)
                .FirstOrDefault(hex => hex != null && !hex.IsSelf);
            if (returnHexagon != null) {
                break;
            }
        }

        return returnHexagon;
    }

    public Hexagon GetCenterHexagonOfGcId(string gcId) {
        var hexes = GetHexagonsByGcId(gcId);
        if (hexes == null || hexes.Count == 0) {
            return null;
        }

        var hexList = hexes.Values.ToList();

        // Averages all coordinates through HexCoord's + and / operators, e.g. (0,0), (2,0) and
        // (4,0) give (2,0).
        var centerHexCoord = hexList.Select(hex => hex.HexCoord)
            .Aggregate((ha, hb) => ha + hb) / hexList.Count;

        Hexagon centerHexagon = null;
        var minDist = float.PositiveInfinity;
        foreach (var hexagon in hexList) {
            var distance = HexCoord.Distance(centerHexCoord, hexagon.HexCoord);
            // Using >= keeps the first hexagon on a tie.
            if (distance >= minDist) continue;
            centerHexagon = hexagon;
            minDist = distance;
        }

        return centerHexagon;
    }

    /// <summary>
    /// Prefers the configured map centre when it is loaded and owned by the player, then the centre
    /// of SelfGcid's territory; if neither exists, the map centre is returned unchanged.
    /// </summary>
    public HexCoord GetSelfCenterHexCoord() {
        HexCoord center = MapUtils.MapSetting.centerCell;
        var hexagon = GetHexagon(center);
        if (hexagon != null && hexagon.IsSelf) {
            return center;
        }

        hexagon = GetCenterHexagonOfGcId(SelfGcid);
        if (hexagon != null) {
            center = hexagon.HexCoord;
        }

        return center;
    }

    private bool HasTooManyHexagons => _hexagonCount > maxHexagonNum;

    public async UniTask RenewHexagonsInView() {
        // This call registers a new CurrentBlock even when the returned column list is empty.
        var colArray = GetHexagonsToRetrieveInView();
        if (colArray.Count == 0) {
            return;
        }

        // Runs after the new block exists, so eviction already treats it as current and keeps it.
        CheckAndRemoveOldBlocks();

        var response = await RetrieveHexagonsFromServer(colArray);

        // A null response, meaning the server reported "data nil", adds nothing.
        AfterRetrieveHexagons(response);
    }
    
    public async UniTask<HexCoord> GetCenterHexCoordByUserGcId(int gcId) {
        try {
            // Reads center_cell's x and y from the friend-territory reply; a failed request or
            // cast is logged and rethrown.
            var center = (Dictionary<string, object>)(await Singleton<RequestManager>.Instance.DoQueryAsync(APIFriends.ToFriendsTerritory(gcId),
                HTTPMethods.Post)).GetJsonData()["center_cell"];
            return new HexCoord(Convert.ToSingle(center["x"]), Convert.ToSingle(center["y"]));
        } catch (Exception e) {
            Debug.LogError(e.Message);
            throw;
        }
    }
    

    /// <summary>
    /// An occupied coordinate leaves the indexes and the count unchanged; otherwise the hexagon
    /// goes into CurrentBlock whatever its position.
    /// </summary>
    private void RegisterHexagon(Hexagon hexagon) {
        if (GetHexagon(hexagon.HexCoord) != null) {
            return;
        }

        RegisterHexagonByXy(hexagon.HexCoord, hexagon);
        RegisterHexagonByGcId(hexagon.GcId, hexagon);

        if (CurrentBlock == null) {
            // Only the block-creating side effect is wanted here; the column list is discarded.
            GetHexagonsToRetrieveInView();
        }
        RegisterHexagonToBlock(CurrentBlock.BlockIndex, hexagon);

        _hexagonCount++;
    }

    /// <summary>
    /// Expands compact rows in place into [x, y, a, b]. A row that starts with any string continues
    /// the previous column at the next y, while a row with numbers sets x and y anew; a missing
    /// third value becomes 1 and a missing fourth becomes 0. E.g. [3,5,2], ["s"], ["s",4] become
    /// [3,5,2,0], [3,6,1,0], [3,7,4,0].
    /// </summary>
    private static void RestoreHexagonsInfo(ref List<object> hexagonsInfo) {
        var lastHexX = 0;
        var lastHexY = 0;

        foreach (var info in hexagonsInfo.Cast<List<object>>()) {
            if (info[0] is string) {
                info[0] = lastHexX;
                info.Insert(1, lastHexY + 1);
                lastHexY++;
            } else {
                lastHexX = Convert.ToInt32(info[0]);
                lastHexY = Convert.ToInt32(info[1]);
            }

            if (info.Count == 2) {
                info.Add(1);
            }

            if (info.Count == 3) {
                info.Add(0);
            }
        }
    }

    private static HexCoord GetHexCoordFromHexagonInfoArray(List<object> info) {
        return new HexCoord(Convert.ToSingle(info[0]), Convert.ToSingle(info[1]));
    }

    private static HexData GetHexDataFromHexagonInfoArray(
        List<object> info, int cellId, int characterId) {
        return new HexData(
            cellId,
            characterId,
            Convert.ToInt32(info[2]),
            Convert.ToInt32(info[3])
        );
    }

    /// <summary>
    /// The column dictionary is made on first use, and an existing row entry is never replaced.
    /// </summary>
    private void RegisterHexagonByXy(HexCoord hexCoord, Hexagon hexagon) {
        var hexes = GetHexagonsByX((int)hexCoord.hx);
        if (hexes != null) {
            if (hexes.ContainsKey((int)hexCoord.hy)) {
                return;
            }
        } else {
            hexes = new Dictionary<int, Hexagon>();
            _allHexagonsByXy.Add((int)hexCoord.hx, hexes);
        }
        hexes.Add((int)hexCoord.hy, hexagon);
    }

    private void RegisterHexagonByGcId(string gcId, Hexagon hexagon) {
        var hexes = GetHexagonsByGcId(gcId);
        if (hexes != null) {
            if (hexes.ContainsKey(hexagon.Key)) {
                return;
            }
        } else {
            hexes = new Dictionary<(int, int), Hexagon>();
            _allHexagonsByGcId.Add(gcId, hexes);
        }
        hexes.Add(hexagon.Key, hexagon);
    }

    private void RegisterHexagonToBlock(int blockIndex, Hexagon hexagon) {
        if (!_allBlocks.TryGetValue(blockIndex, out var hexagonBlock)) {
            return;
        }
        hexagonBlock.RegisterHexagon(hexagon);
    }

    /// <summary>
    /// Only a coordinate that is registered lowers the count, so repeated calls cannot drive it
    /// below the number of hexagons.
    /// </summary>
    private void UnregisterHexagon(int blockIndex, Hexagon hexagon) {
        if (GetHexagon(hexagon.HexCoord) == null) {
            return;
        }

        UnregisterHexagonByXy(hexagon.HexCoord);
        UnregisterHexagonByGcId(hexagon.GcId, hexagon);
        UnregisterHexagonFromBlock(blockIndex, hexagon);

        _hexagonCount--;
    }

    private void UnregisterHexagonByXy(HexCoord hexCoord) {
        var hexes = GetHexagonsByX((int)hexCoord.hx);
        if (hexes == null) {
            return;
        }
        if (!hexes.ContainsKey((int)hexCoord.hy)) {
            return;
        }
        hexes.Remove((int)hexCoord.hy);
    }

    private void UnregisterHexagonByGcId(string gcId, Hexagon hexagon) {
        var hexes = GetHexagonsByGcId(gcId);
        if (hexes == null) {
            return;
        }
        if (!hexes.ContainsKey(hexagon.Key)) {
            return;
        }
        hexes.Remove(hexagon.Key);
    }

    private void UnregisterHexagonFromBlock(int blockIndex, Hexagon hexagon) {
        if (!_allBlocks.TryGetValue(blockIndex, out var hexagonBlock)) {
            return;
        }
        hexagonBlock.UnregisterHexagon(hexagon);
    }

    private Dictionary<int, int[]> GetHexagonsToRetrieveInView() {
        // Each call adds the new block to _allBlocks with Add, which throws if its BlockIndex is
        // already present.
        CurrentBlock = new HexagonBlock(
            Singleton<CameraView>.Instance.HexCachedBoundaries,
            Singleton<CameraView>.Instance.HexBoundaries);

        _allBlocks.Add(CurrentBlock.BlockIndex, CurrentBlock);

        return CurrentBlock.GetHexagonsToRetrieveInBlock();
    }

    /// <summary>
    /// Walks blocks by ascending index, skipping the current block and those with IsSelf, removing
    /// blocks left empty, and stopping once the count is back at or below the limit.
    /// </summary>
    private void CheckAndRemoveOldBlocks() {
        if (!HasTooManyHexagons) {
            return;
        }

        var blocksToDestroy = _allBlocks.Keys.OrderBy(idx => idx).ToList();
        foreach (var blockIndex in blocksToDestroy) {
            if (blockIndex != CurrentBlock.BlockIndex && !_allBlocks[blockIndex].IsSelf) {
                // Not awaited: it runs in step only until its first frame yield, so the checks
                // below see just the hexagons handled so far.
                DestroyHexagonsInBlock(_allBlocks[blockIndex]);
                if (_allBlocks[blockIndex].IsEmpty) {
                    _allBlocks.Remove(blockIndex);
                }
            }
            if (!HasTooManyHexagons) {
                break;
            }
        }
    }

    /// <summary>
    /// Yields one frame after every batchRenderCount hexagons, e.g. after the 60th and 120th with
    /// the default.
    /// </summary>
    private async void DestroyHexagonsInBlock(HexagonBlock hexagonBlock) {
        var hexagonNum = 0;
        foreach (var hexagon in hexagonBlock.Hexagons) {
            DestroyHexagon(hexagonBlock.BlockIndex, hexagon);
            hexagonNum++;
            if (hexagonNum % batchRenderCount == 0) {
                await UniTask.DelayFrame(1);
            }
        }
    }

    private static async UniTask<ServerResponse> RetrieveHexagonsFromServer(Dictionary<int, int[]> colArray) {
        try {
            var request = APIMap.HexagonsData(colArray);
            return await Singleton<RequestManager>.Instance.DoQueryAsync(request, HTTPMethods.Post);
        } catch (ResponseHasErrorException e) {
            // The "data nil" error is treated as no data and turned into null; every other error
            // is rethrown.
            if (e.Message == "data nil") {
                return null;
            }
            throw;
        }
    }

    private void AfterRetrieveHexagons(ServerResponse response) {
        if (response != null) {
            SetHexagonDataAttrAndWork(MapRefreshFactory.Instance
                .DecodeHexagonData(response.GetListJsonData()));
        }
    }

    public void SetHexagonDataAttrAndWork(HexagonDataAttr hexagonDataAttr) {
        _hexagonDataAttr = hexagonDataAttr;
        ParseHexagonData(_hexagonDataAttr);
    }

    /// <summary>
    /// It is async void, so callers resume before parsing ends. Owner groups and each group's cells
    /// are shuffled, so creation order is random.
    /// </summary>
    public async void ParseHexagonData(HexagonDataAttr hexagonDataAttr) {
        var hexData = hexagonDataAttr.hexagonDtatAttrs;

        if (hexData.Length == 0) {
            return;
        }

        hexData.Shuffle();
        for (var dataIndex = 0;  dataIndex < hexData.Length; dataIndex++) {
            RestoreHexagonsInfo(ref hexData[dataIndex].hexInfo);
            hexData[dataIndex].hexInfo.Shuffle();

            var gcId = hexData[dataIndex].gcId;
            var cellId = hexData[dataIndex].cellId;
            var characterId = hexData[dataIndex].characterId;

            // The owner of a group's first cell becomes SelfGcid only if that cell is marked as
            // the player's.
            if (SelfGcid != gcId) {
                SetSeldGcid(
                    GetHexDataFromHexagonInfoArray(
                        (List<object>)hexData[dataIndex].hexInfo[0],
                        cellId,
                        characterId
                    ),
                    gcId
                );
            }

            foreach (var info in hexData[dataIndex].hexInfo.Cast<List<object>>()) {
                var hexCoord = GetHexCoordFromHexagonInfoArray(info);
                var hexData1 = GetHexDataFromHexagonInfoArray(info, cellId, characterId);

                if (GetHexagon(hexCoord) == null) {
                    CreateHexagon(gcId, hexCoord, hexData1);
                } else {
                    UpdateHexagon(gcId, hexCoord, hexData1);
                }

                // The frame yield is keyed to the group index, so every cell of groups 0, 60, 120
                // and so on yields one frame with the default batchRenderCount.
                if (dataIndex % batchRenderCount == 0) {
                    await UniTask.DelayFrame(1);
                }
            }
        }

        if (hexData.Length != 0) {
            // Raised only after every group has been processed and all frame yields are done.
            EmitOnHexagonsUpdated();
        }
    }

    /// <summary>
    /// Only info[0] is read after the expansion, and a coordinate with no loaded hexagon is
    /// ignored.
    /// </summary>
    public void UpdateSingleHexagon(
        string gcId, List<object> info, int cellId, int characterId) {
        RestoreHexagonsInfo(ref info);

        var hexInfo = (List<object>)info[0];
        var hexCoord = GetHexCoordFromHexagonInfoArray(hexInfo);
        var hexData = GetHexDataFromHexagonInfoArray(hexInfo, cellId, characterId);

        if (GetHexagon(hexCoord) != null) {
            UpdateHexagon(gcId, hexCoord, hexData);
        }
    }

    private void SetSeldGcid(HexData hexData, string gcid) {
        if (!hexData.isMine) {
            return;
        }
        SelfGcid = gcid;
    }

    private void CreateHexagon(string gcId, HexCoord hexCoord, HexData hexData) {
        var newHexagon = Singleton<HexagonFactory>.Instance.CreateHexagon(gcId, hexCoord, hexData);
        RegisterHexagon(newHexagon);
    }

    private void UpdateHexagon(string gcId, HexCoord hexCoord, HexData hexData) {
        var hexagon = GetHexagon(hexCoord);
        if (hexagon == null) {
            return;
        }

        // A change of owner moves the hexagon between owner indexes, while the x/y index stays as
        // it is because the coordinate does not change.
        var oldGcId = hexagon.GcId;
        if (oldGcId != gcId) {
            UnregisterHexagonByGcId(oldGcId, hexagon);
            RegisterHexagonByGcId(gcId, hexagon);
        }

        hexagon.UpdateHexagon(gcId, hexData);
    }

    private void DestroyHexagon(int blockIndex, Hexagon hexagon) {
        // Hexagons reporting IsReset are skipped entirely.
        if (hexagon.IsReset) {
            return;
        }

        // A hexagon that lies inside the current view is moved to the current block and stays
        // loaded; only those outside are unregistered and destroyed.
        if (CurrentBlock.IsHexagonInsideBlock(hexagon.HexCoord)) {
            UnregisterHexagonFromBlock(blockIndex, hexagon);
            RegisterHexagonToBlock(CurrentBlock.BlockIndex, hexagon);
        } else {
            UnregisterHexagon(blockIndex, hexagon);
            hexagon.DestroyHexagon();
        }
    }

    public void ClearHexagons() {
        ClearAllHexagons();
        HexagonsUpdated = null;
    }

    private void ClearAllHexagons() {
        foreach (var hexagonBlock in _allBlocks.Values) {
            foreach (var hexagon in hexagonBlock.Hexagons) {
                UnregisterHexagon(hexagonBlock.BlockIndex, hexagon);
                hexagon.DestroyHexagon();
            }
        }

        // The final clears also drop empty columns and owner entries left behind by the
        // unregistrations.
        _allBlocks.Clear();
        _allHexagonsByGcId.Clear();
        _allHexagonsByXy.Clear();
    }

    private static void EmitOnHexagonsUpdated() {
        HexagonsUpdated?.Invoke();
    }

    private void Awake() {
        // Map refresh events reach this manager through an observer wrapping it.
        GameEventManager.Instance.RegisterObserver(GameEvent.MapRefresh, new MapRefreshObserverHexagonManager(this));
    }
}
