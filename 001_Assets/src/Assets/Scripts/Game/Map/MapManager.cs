/*
 * Loads the hexagon map and keeps it current. InitMap adds the listeners and places the camera.
 * Each camera view change starts or restarts an alarm whose callback renews the hexagons in view,
 * raises OnMapViewUpdated and plays the fighting sound. A full refresh posts a request, gives the
 * response to MapRefresh observers and then runs the fight check. A single-hexagon refresh parses
 * one nested list into a cell update. DestroyMap removes the listeners and clears the map state.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using UniRx.Async;
using UnityEngine;

public class MapManager : Singleton<MapManager> {
    // == Private variables start
    
    private const float MapRenewThresholdTime = 0.7f;
    /// <summary>
    /// Created on the first view change and then reused: a stopped alarm is started and a running
    /// one restarted, and either way UpdateMap is its callback.
    /// </summary>
    private Alarm _mapRenewAlarm;
    
    // == Private variables end
    
    public static event Action OnMapUpdated;
    public static event Action OnMapViewUpdated;
    
    private void Awake() {
        // Registers an observer for MapRefresh; AfterGetRefreshData sends the full-refresh
        // response to it through GameEventManager.
        GameEventManager.Instance.RegisterObserver(GameEvent.MapRefresh, new MapRefreshObserverMapManager(this));        
    }

    public async UniTask InitMap() {        
        // Listeners are added before the camera move, so the view change from that move already
        // goes through CheckRenewMap.
        AddListeners();
        await UpdateCameraView();
    }

    public async UniTask RefreshMap() {
        if (ScenesController.CurrentScreenName != "HexagonMap") return;
        
        // Full refresh first, then the selected hexagon, so the selected cell gets its own request
        // after the map update.
        await ForceRefreshMap();
        await RefreshSelectedHexagon();
    }

    public async UniTask RefreshSelectedHexagon() {
        // Skips the request when nothing is selected, then uses SelectedHexCoord as the coordinate
        // to refresh.
        if (Singleton<HexagonSelectManager>.Instance.SelectedHexagon == null) {
            return;
        }
        await RefreshHexagon(Singleton<HexagonSelectManager>.Instance.SelectedHexCoord);
    }

    public async UniTask RefreshHexagon(HexCoord hexCoord) {
        if (ScenesController.CurrentScreenName != "HexagonMap") return;

        // Any exception from the request or the parsing, such as an empty list, is logged and the
        // map is left as it was.
        try {
            var response = await Singleton<RequestManager>.Instance.DoGetQueryAsync(APIMap.RefreshHexagon(hexCoord));
            var data = response.GetListJsonData();
            var hexData = data[0] as List<object>;
            ParseSingleHexagonRefresh(hexData);
        } catch (Exception e) {
            Debug.Log(e.Message);
        }
    }

    public async UniTask ForceRefreshMap() {
        var request = APIMap.Refresh();
        var response = await Singleton<RequestManager>.Instance.DoQueryAsync(request, HTTPMethods.Post);
        await AfterGetRefreshData(response);
    }

    /// <summary>
    /// Undoes InitMap and also clears the subscribers of OnMapUpdated.
    /// </summary>
    public void DestroyMap() {
        RemoveListeners();

        OnMapUpdated = null;
        
        // With MapSetting null, HexagonSelectManager.ScreenClick ignores taps.
        MapUtils.MapSetting = null;
        
        Singleton<HexagonManager>.Instance.ClearHexagons();
        Singleton<HexagonSelectManager>.Instance.ResetSelectedHexagon();
    }

    /// <summary>
    /// MapSetting must already exist; the bounds and distance are copied before
    /// MapUtils.UpdateMapSetting is called.
    /// </summary>
    public void SetMapSettingAttrAndWork(MapSettingAttr attr) {
        MapUtils.MapSetting.top = attr.top;
        MapUtils.MapSetting.bottom = attr.bottom;
        MapUtils.MapSetting.left = attr.left;
        MapUtils.MapSetting.right = attr.right;
        MapUtils.MapSetting.distance = attr.distance;

        UpdateRefreshInterval(attr.refresh_interval);
        
        MapUtils.UpdateMapSetting();
    }
    
    private void CheckRenewMap() {
        if (_mapRenewAlarm == null) {
            _mapRenewAlarm = new Alarm(MapRenewThresholdTime, UpdateMap);
        }
        if (_mapRenewAlarm.IsStopped) {
            _mapRenewAlarm.Start();
        } else {
            _mapRenewAlarm.Restart();
        }
    }

    private static async void UpdateMap() {
        EmitOnMapViewUpdated();
        
        // OnMapViewUpdated is raised before the renewal and the sound is played after it; as async
        // void, callers cannot await it.
        await Singleton<HexagonManager>.Instance.RenewHexagonsInView();

        AfterMapViewUpdated();
    }

    private static async UniTask UpdateCameraView() {
        var selectedHexagon = Singleton<HexagonSelectManager>.Instance.SelectedHexagon;
        // The camera returns to the selected hexagon if there is one, else to the map's centre
        // cell; duration 0 moves it without animation.
        HexCoord hexCoord = selectedHexagon != null ? selectedHexagon.HexCoord : MapUtils.MapSetting.centerCell;
        
        await Singleton<CameraView>.Instance.MoveTo(hexCoord, 0.0f);
    }
    
    private void AddListeners() {
        CameraView.ViewChangeCompleteAsync += CheckRenewMap;
        // Each HexagonsUpdated raises both OnMapUpdated and OnMapViewUpdated.
        HexagonManager.HexagonsUpdated += EmitOnMapUpdated;
        HexagonManager.HexagonsUpdated += EmitOnMapViewUpdated;
    }

    private void RemoveListeners() {
        CameraView.ViewChangeCompleteAsync -= CheckRenewMap;
        HexagonManager.HexagonsUpdated -= EmitOnMapUpdated;
        HexagonManager.HexagonsUpdated -= EmitOnMapViewUpdated;
    }

    private static void EmitOnMapUpdated() {
        OnMapUpdated?.Invoke();
    }
    
    private static void EmitOnMapViewUpdated() {
        OnMapViewUpdated?.Invoke();
    }
    
    private static void AfterMapViewUpdated() {
        Singleton<AudioController>.Instance.PlayMapFightingSound(1f);
    }

    private static async UniTask AfterGetRefreshData(ServerResponse response) {
        GameEventManager.Instance?.NotifySubject(GameEvent.MapRefresh, response);
        await Singleton<AttackManager>.Instance.FightingCheck();
    }
    
    private void UpdateRefreshInterval(int refreshInterval) {
        // Finds the refresh task by its name and sets its interval from the server's
        // refresh_interval.
        Singleton<MapSceneManager>.Instance.ScheduledTaskManager.GetScheduledTask("ScheduledTaskRefreshMap").SetInterval(Convert.ToInt32(refreshInterval));
    }
    
    private static void ParseSingleHexagonRefresh(List<object> data) {
        try {
            // C#原本內建的方法無法正確轉換 Json data 至物件內
            var cellData = (List<object>) data[0];
            var hexagonData = (List<object>) data[1];

            // cellData holds the owner id, then the x and y coordinates; hexagonData goes to
            // UpdateSingleHexagon as it is.
            var gcId = cellData[0].ToString();
            var px = Convert.ToInt32(cellData[1]);
            var py = Convert.ToInt32(cellData[2]);

            Singleton<HexagonManager>.Instance.UpdateSingleHexagon(gcId, hexagonData, px, py);
        } catch (Exception e) {
            Debug.LogError(e.Message);
        }
    }
}
