/*
 * Turns map taps into hexagon selection, and the tap is handled in one of three modes held in
 * _selectMode. In Normal mode a tap selects a hexagon, draws the pointer, highlights every hexagon
 * sharing its GcId, moves the camera and shows the info panel. Locked mode accepts only one
 * awaited hexagon and runs a callback when it is tapped. ChoosePropsPlace mode lets the next tap
 * either choose a hexagon from a given list or cancel. SelectedHexagon and HighlightedGcId are
 * shared by these paths and by Refresh, and the tap listener exists only while the component is
 * enabled.
 */
using System.Collections.Generic;
using System.Linq;
using Valderix;
using UnityEngine;
using UniRx.Async;

public class HexagonSelectManager : Singleton<HexagonSelectManager> {
    // == Private variables start
    private const bool Highlight = true;
    /// <summary>
    /// Named values for the isHighlight argument of HighlightHexagons, so call sites read as
    /// Highlight or Unhighlight instead of a bare bool.
    /// </summary>
    private const bool Unhighlight = false;
    
    /// <summary>
    /// When true, UpdateSelectedHexagon selects the hexagon but skips the delayed info panel.
    /// </summary>
    private bool _isIgnorePanel = false;
    /// <summary>
    /// The only hexagon a tap may select in Locked mode; SwitchToNormalFromModeLock sets it back to
    /// null.
    /// </summary>
    private Hexagon _waitSelectHexagon;
    /// <summary>
    /// Runs at most once: HandleLockedHexagonClick nulls it after invoking it, and
    /// CancelWaitForSelectHexagon nulls it without invoking it.
    /// </summary>
    private OnLockedHexagonSelected _onLockedHexagonSelected;
    
    private SelectMode _selectMode = SelectMode.Normal;
    /// <summary>
    /// Holds the very list passed to WaitForChoosePropsPlace rather than a copy, so the Clear in
    /// SwitchToNormalFromModeProps empties that caller's list object too.
    /// </summary>
    private List<Hexagon> _availablePlaceHexagons = new List<Hexagon>();

    /// <summary>
    /// WaitForChoosePropsPlace sets each of these two events to null before adding its callback, so
    /// only the latest callbacks fire.
    /// </summary>
    private event OnPropsPlaceChosen OnPropsPlaceChosenHandler;
    private event OnPropsPlaceCanceled OnPropsPlaceCanceledHandler;
    // ==Private variables end
    
    public Hexagon SelectedHexagon { get; private set; }
    public HexCoord SelectedHexCoord { get; private set; }
    /// <summary>
    /// GcId of the group now highlighted; HighlightHexagonsWith compares against it to skip repeats
    /// and to find the group it must unhighlight.
    /// </summary>
    public string HighlightedGcId { get; private set; }
    
    private enum SelectMode { Normal = 1, Locked, ChoosePropsPlace }
    public delegate void OnLockedHexagonSelected();
    public delegate void OnPropsPlaceChosen(HexCoord hexCoord);
    public delegate void OnPropsPlaceCanceled();

    /// <summary>
    /// HighlightedGcId starts as "-1", and HighlightHexagonsWith looks this value up as the
    /// previous group on its first run.
    /// </summary>
    public HexagonSelectManager() {
        HighlightedGcId = "-1";
        SelectedHexCoord = null;
        SelectedHexagon = null;
    }

    /// <summary>
    /// 選取座標區塊，如果已達選取上限，則自動回收最先選擇的區塊
    /// </summary>
    /// <param name="hexCoord">選取區塊的座標</param>
    public async UniTask SelectHexagonOn(HexCoord hexCoord) {
        // Taps go through this method and the mode decides which handler runs; only the Wait
        // methods and the handlers themselves change the mode.
        switch (_selectMode) {
            case SelectMode.Normal:
                await HandleNormalHexagonClick(hexCoord);
                break;
            case SelectMode.Locked:
                await HandleLockedHexagonClick(hexCoord);
                break;
            case SelectMode.ChoosePropsPlace:
                HandleChoosePropsPlace(hexCoord);
                break;
        }
    }

    /// <summary>
    /// 設定鏡頭聚焦在某區塊座標上
    /// </summary>
    /// <param name="hexCoord">選取的區塊座標</param>
    /// <param name="zoomSize">模式為縮放時的縮放大小</param>
    public async UniTask FocusOnHexagon(HexCoord hexCoord, float zoomSize = 12f) {
        // Move and zoom both run for 0.5 s at the same time, and the task ends when both have
        // finished.
        await UniTask.WhenAll(
            Singleton<CameraView>.Instance.MoveTo(hexCoord, 0.5f),
            Singleton<CameraView>.Instance.ZoomTo(zoomSize, 0.5f));
    }

    public void SetIgnorePanel(bool ignorePanel) {
        _isIgnorePanel = ignorePanel;
    }

    /// <summary>
    /// 移動到自己領地的中央處
    /// </summary>
    /// <param name="isSelectCenterCell">是否要選中自己領地的中央區塊</param>
    /// <param name="isZoomOut">是否模式為縮放</param>
    /// <param name="isResetDirection">是否重置攝影機方向</param>
    public async UniTask FocusSelfTerritory(bool isSelectCenterCell = true, bool isZoomOut = false, bool isResetDirection = false) {
        // When the centre cell will not be selected, the old selection, pointer and panel are
        // cleared before the camera moves.
        if (!isSelectCenterCell) {
            ResetSelectedHexagon();
        }

        var centerHexCoord = Singleton<HexagonManager>.Instance.GetSelfCenterHexCoord();

        // All tasks run together; zoom to 6 and rotation to 0 are added only when their flags are
        // set.
        var tasks = new List<UniTask> {
            Singleton<CameraView>.Instance.MoveTo(centerHexCoord, 0.5f)
        };

        if (isZoomOut) {
            tasks.Add(Singleton<CameraView>.Instance.ZoomTo(6f, 0.5f));
        }

        if (isResetDirection) {
            tasks.Add(Singleton<CameraView>.Instance.RotateTo(0f, 0.5f));
        }
        
        await UniTask.WhenAll(tasks);
        
        // Selecting the centre also highlights its owner's group; otherwise only the SelfGcid
        // group is highlighted, with no selection.
        if (isSelectCenterCell) {
            await SelectHexagonOn(centerHexCoord);
        } else {
            await HighlightHexagonsWith(Singleton<HexagonManager>.Instance.SelfGcid);
        }
    }

    // 只有當排程等待被觸發，此函式才收到角色終於走到某塊有效的區塊(可選擇的區塊)
    public async UniTask WaitForSelectHexagonOn(Hexagon hexagon, OnLockedHexagonSelected callback) {
        // A null hexagon returns at once and leaves the current mode unchanged.
        if (hexagon == null) return;
        
        // Mode, target and callback are set before the camera animation is awaited, so a tap
        // during the animation already goes to HandleLockedHexagonClick.
        _selectMode = SelectMode.Locked;
        _waitSelectHexagon = hexagon;
        _onLockedHexagonSelected = callback;

        ResetSelectedHexagon();
        
        // Zoom, move and rotation run together; the pointer, the "0" highlight and the full camera
        // lock follow only after all three finish.
        await UniTask.WhenAll(
            Singleton<CameraView>.Instance.ZoomTo(6f, 0.5f),
            Singleton<CameraView>.Instance.MoveTo(hexagon.HexCoord, 0.5f),
            Singleton<CameraView>.Instance.RotateTo(0f, 0.5f));
        // 畫出選定座標的箭頭
        Singleton<SelectPointerRenderer>.Instance.RenderSelectPointerOn(hexagon, false);
        // 畫出選定擁有者的區塊光圈
        await HighlightHexagonsWith("0");
        // 鎖定鏡頭位置
        Singleton<CameraView>.Instance.Lock(CameraView.CameraLockType.All);
    }

    /// <summary>
    /// Does nothing unless in Locked mode, so it cannot cut short a props-place choice.
    /// </summary>
    public void CancelWaitForSelectHexagon() {
        if (_selectMode != SelectMode.Locked) return;

        // Clears the awaited hexagon, calls CameraView.Lock with its default argument and returns
        // to Normal mode.
        SwitchToNormalFromModeLock();

        _onLockedHexagonSelected = null;
        ResetSelectedHexagon();
    }

    /// <summary>
    /// The next tap anywhere ends this mode, as HandleChoosePropsPlace always switches back to
    /// Normal.
    /// </summary>
    public void WaitForChoosePropsPlace(List<Hexagon> availableHexagons,
        OnPropsPlaceChosen chosenCallback,
        OnPropsPlaceCanceled canceledCallback) {
        _selectMode = SelectMode.ChoosePropsPlace;

        Singleton<CameraView>.Instance.Lock(CameraView.CameraLockType.Rotation);

        _availablePlaceHexagons = availableHexagons;
        OnPropsPlaceChosenHandler = null;
        OnPropsPlaceChosenHandler += chosenCallback;
        OnPropsPlaceCanceledHandler = null;
        OnPropsPlaceCanceledHandler += canceledCallback;

        // Each allowed hexagon is marked here; HandleChoosePropsPlace removes the marks through
        // HexagonEffectManager.
        availableHexagons.ForEach(h => h.HighlightAllowPlace());
    }

    /// <summary>
    /// Starts the highlight or unhighlight task of every hexagon at once and waits for all of them.
    /// </summary>
    public async UniTask HighlightHexagons(IEnumerable<Hexagon> hexagons, bool isHighlight=Highlight) {
        await UniTask.WhenAll(
            hexagons.Select(hexagon => isHighlight ? hexagon.HighlightHexagon() : hexagon.UnhighlightHexagon()));    
    }

    /// <summary>
    /// Redraws pointer, owner highlight and selection for the current hexagon; with nothing
    /// selected it does nothing.
    /// </summary>
    public async UniTask Refresh() {
        if (SelectedHexagon == null) return;

        // 不是排程，就處理箭頭
        Singleton<SelectPointerRenderer>.Instance.UpdateSelectPointerOn(SelectedHexagon, _selectMode == SelectMode.Normal);
        
        // HighlightHexagonsWith returns early when the GcId has not changed, so the group
        // highlight is redrawn only if the selected hexagon's owner changed.
        await UniTask.WhenAll(
            HighlightHexagonsWith(SelectedHexagon.GcId),
            UpdateSelectedHexagon());
    }

    /// <summary>
    /// SelectedHexCoord is left as it was, so it still holds the last selected coordinate after
    /// this reset.
    /// </summary>
    public void ResetSelectedHexagon() {
        if (SelectedHexagon != null) {
            SelectedHexagon.DeselectHexagon();
        }
        
        SelectedHexagon = null;
        Singleton<SelectPointerRenderer>.Instance.DestroySelectPointer();
        Singleton<HexagonInfoPanel>.Instance.HideHexagonInfoPanel();
    }

    private void AddListeners() {
        InputManager.ScreenClick += ScreenClick;
    }

    private void RemoveListeners() {
        InputManager.ScreenClick -= ScreenClick;
    }

    /// <summary>
    /// async void handler for InputManager.ScreenClick: taps are ignored until a map setting
    /// exists, and outside the HexagonMap scene; the tap position is rounded to the nearest hex
    /// coordinate.
    /// </summary>
    private async void ScreenClick(Vector3 screenPosition) {
        if (MapUtils.MapSetting == null) return;

        var hexCoord = MapUtils.ScreenToMapHexCoordRound(Singleton<CameraView>.Instance.Camera, screenPosition);

        if (!ScenesController.IsCurrentScene("HexagonMap")) return;
        await SelectHexagonOn(hexCoord);
    }

    /// <summary>
    /// Subscribes while enabled and OnDisable unsubscribes, so a disabled manager gets no taps.
    /// </summary>
    private void OnEnable() {
        AddListeners();
    }

    private void OnDisable() {
        RemoveListeners();
    }
    
    private async UniTask HandleNormalHexagonClick(HexCoord hexCoord) {
        var hexagon = Singleton<HexagonManager>.Instance.GetHexagon(hexCoord);
        // Coordinates with no hexagon are ignored before any analytics event is logged.
        if (hexagon == null) return;

        Singleton<AnalyticsManager>.Instance.Log(Valderix.AnalyticsEvents.HexagonMapEvents.SelectLand());
        
        // Tapping the already selected hexagon skips the deselect but still redraws pointer,
        // highlight, selection and camera.
        if (SelectedHexagon != null && SelectedHexagon != hexagon) {
            SelectedHexagon.DeselectHexagon();
            Singleton<HexagonInfoPanel>.Instance.HideHexagonInfoPanel();
        }
        
        SelectedHexagon = hexagon;
        SelectedHexCoord = hexagon.HexCoord;

        Singleton<SelectPointerRenderer>.Instance.RenderSelectPointerOn(SelectedHexagon, true);
        
        // Highlight, selection with its delayed panel, and the 0.5 s camera move run together.
        await UniTask.WhenAll(
            HighlightHexagonsWith(SelectedHexagon.GcId),
            UpdateSelectedHexagon(),
            Singleton<CameraView>.Instance.MoveTo(hexCoord, 0.5f));
    }

    private async UniTask HandleLockedHexagonClick(HexCoord hexCoord) {
        // Without an awaited hexagon the manager drops back to Normal, and this tap is not handled
        // as a selection.
        if (_waitSelectHexagon == null) {
            _selectMode = SelectMode.Normal;
            return;
        }

        // Every tap in Locked mode clears the current selection, even a tap on the wrong hexagon.
        if (SelectedHexagon != null) {
            ResetSelectedHexagon();
        }

        var hexagon = Singleton<HexagonManager>.Instance.GetHexagon(hexCoord);
        // A wrong or empty tap leaves Locked mode on, so the player must still tap the awaited
        // hexagon.
        if (hexagon == null || hexagon != _waitSelectHexagon) return;

        // The awaited hexagon is selected with the normal flow first, then the callback runs once,
        // then the mode goes back to Normal.
        await HandleNormalHexagonClick(_waitSelectHexagon.HexCoord);
        if (_onLockedHexagonSelected != null) {
            _onLockedHexagonSelected.Invoke();
            _onLockedHexagonSelected = null;
        }
        SwitchToNormalFromModeLock();
    }
    
    private void SwitchToNormalFromModeLock() {
        _waitSelectHexagon = null;
        Singleton<CameraView>.Instance.Lock();
        _selectMode = SelectMode.Normal;
    }

    /// <summary>
    /// Any tap ends the mode: a coordinate in the list fires the chosen event, and any other fires
    /// the canceled event.
    /// </summary>
    private void HandleChoosePropsPlace(HexCoord hexCoord) {
        Singleton<CameraView>.Instance.Lock();

        if (IsPlaceableHexCoord(hexCoord)) {
            OnPropsPlaceChosenHandler?.Invoke(hexCoord);
        } else {
            OnPropsPlaceCanceledHandler?.Invoke();
        }

        foreach (var hexagon in _availablePlaceHexagons) {
            // Marks come off every listed hexagon whichever event fired.
            Singleton<HexagonEffectManager>.Instance.ToggleMarkHexagon(hexagon, false);
        }

        SwitchToNormalFromModeProps();
    }

    /// <summary>
    /// Compares coordinates with EqualTo rather than Hexagon references, so the tapped coordinate
    /// need not come from the same object.
    /// </summary>
    private bool IsPlaceableHexCoord(HexCoord hexCoord) {
        return _availablePlaceHexagons.Any(hex => {
            return hex.HexCoord.EqualTo(hexCoord);
        });
    }
    
    private void SwitchToNormalFromModeProps() {
        _selectMode = SelectMode.Normal;
        _availablePlaceHexagons.Clear();
    }
    
    private async UniTask UpdateSelectedHexagon() {
        if (SelectedHexagon == null) return;

        // Holds the hexagon in a local variable so a new selection made during the await does not
        // change which hexagon's state is checked or shown.
        var currentSelectedHexagon = SelectedHexagon;
        await currentSelectedHexagon.SelectHexagon();

        if (currentSelectedHexagon.IsSelected) {
            // The panel appears 0.15 s after selection, and never in ChoosePropsPlace mode or
            // while _isIgnorePanel is set.
            if (_selectMode != SelectMode.ChoosePropsPlace && !_isIgnorePanel) {
                await UniTask.Delay(System.TimeSpan.FromSeconds(0.15f), false, PlayerLoopTiming.Update);
                await Singleton<HexagonInfoPanel>.Instance.ShowHexagonInfo(currentSelectedHexagon);
            }
        }
    }

    /// <summary>
    /// Moves the highlight from the old owner group to gcId. Example: with "A" highlighted, a call
    /// with "B" highlights B's hexagons and unhighlights A's together. A call with "0" only
    /// unhighlights A's. A repeat of "B", or an id whose group lookup returns null, changes
    /// nothing.
    /// </summary>
    private async UniTask HighlightHexagonsWith(string gcId) {
        var hexagonsWithGcId = Singleton<HexagonManager>.Instance.GetHexagonsByGcId(gcId);
        if (hexagonsWithGcId == null || HighlightedGcId == gcId) return;

        var preGcId = HighlightedGcId;
        var preGcIdHexagons = Singleton<HexagonManager>.Instance.GetHexagonsByGcId(preGcId);
        // HighlightedGcId is updated before any await, so a call that overlaps this one already
        // sees the new id.
        HighlightedGcId = gcId;

        if (gcId == "0") {
            if (preGcIdHexagons == null) return;
            await HighlightHexagons(preGcIdHexagons.Values.ToArray(), Unhighlight);
        } else {
            if (preGcIdHexagons == null) {
                await HighlightHexagons(hexagonsWithGcId.Values.ToArray(), Highlight);
            } else {
                await UniTask.WhenAll(
                    HighlightHexagons(hexagonsWithGcId.Values.ToArray(), Highlight),
                    HighlightHexagons(preGcIdHexagons.Values.ToArray(), Unhighlight));
            }
        }
    }
}
