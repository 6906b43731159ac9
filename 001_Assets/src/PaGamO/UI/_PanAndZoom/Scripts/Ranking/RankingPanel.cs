/*
 * Runs a slide-down map panel that shows ranking lists, with one list block for each combination
 * of rank type and rank scope. Start builds every block from one cached prefab under the scroll
 * content. Each slide-in refreshes rankings behind a loading modal, then fills all lists from the
 * manager's current rank group. Only the block for the current type and scope is shown, in the
 * second of two content blocks below the control block. Toggles swap that block with a slide
 * effect, the dropdown reloads another rank group and rebuilds every list, and sliding out clears
 * all lists.
 */
using I2.Loc;
using Valderix.AnalyticsEvents;
using Valderix.Custom;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Assertions;
using UniRx.Async;
public class RankingPanel : SlideDownPanel
{
    /// <summary>
    /// Slot in _contentBlocks that holds the swappable ranking block; slot 0 holds the control
    /// block.
    /// </summary>
    private const int BlockRankingIdx = 1;

    [SerializeField]
    private Toggle toggleTerritoryRank;
    [SerializeField]
    private Toggle toggleAnswerRank;
    [SerializeField]
    private Toggle toggleWorldSelfRank;
    [SerializeField]
    private DropDownList dropDownList;
    [SerializeField]
    private ScrollContentFitter scrollContentFitter;
    [SerializeField]
    private GameObject blockControl;
    [SerializeField]
    private RankingDataManager rankingManager;

    /// <summary>
    /// Fractions handed to FitContentBlocks when the blocks are laid out from scratch.
    /// </summary>
    private const float ContentPaddingTopPercent = 0.075f;
    private const float ContentPaddingBottomPercent = 0.075f;

    /// <summary>
    /// Two-element array built in PrepareRankingList as {control block, shown ranking block}; only
    /// slot BlockRankingIdx changes afterwards.
    /// </summary>
    private RectTransform[] _contentBlocks;

    private RectTransform _blockControlRect;

    private GameObject _blockRankingPrefab;

    /// <summary>
    /// Parallel lists indexed by GetListIndex: element i of both comes from the same instantiated
    /// block.
    /// </summary>
    private List<RectTransform> _blockRankingRectList;
    private List<ListViewSimple> _listViewRankingList;

    /// <summary>
    /// The view on screen; GetSwitchEffect reads it before SetCurrentRankView overwrites it, so the
    /// transition depends on the old view.
    /// </summary>
    private RankingDataManager.RankType _currentRankType;
    private RankGroup.RankScope _currentRankScope;

    private void SetCurrentRankView(RankingDataManager.RankType rankType, RankGroup.RankScope rankScope)
    {
        _currentRankType = rankType;
        _currentRankScope = rankScope;
    }

    /// <summary>
    /// Flattens type and scope into a row-major index; if rankScopeNum were 2, type 1 with scope 0
    /// gives 1*2+0 = 2. The result lands inside the lists only if both enums run from zero without
    /// gaps and rankScopeNum matches the scope count.
    /// </summary>
    private static int GetListIndex(RankingDataManager.RankType rankType, RankGroup.RankScope rankScope)
    {
        var rankScopeNum = RankGroup.rankScopeNum;
        return (int) rankType * rankScopeNum + (int) rankScope;
    }

    /// <summary>
    /// Creates RankTypeNum * rankScopeNum blocks in index order, so position i matches GetListIndex
    /// for the same pair.
    /// </summary>
    private void InitRankingPanel()
    {
        _blockControlRect = blockControl.GetComponent<RectTransform>();
        if (_blockRankingRectList == null) _blockRankingRectList = new List<RectTransform>();
        if (_listViewRankingList == null) _listViewRankingList = new List<ListViewSimple>();
        for (var i = 0; i < RankingDataManager.RankTypeNum * RankGroup.rankScopeNum; i++)
        {
            var blockRanking = InitBlockRanking();
            _blockRankingRectList.Add((RectTransform) blockRanking.transform);
            _listViewRankingList.Add(InitListViewRanking(blockRanking));
        }
    }

    private GameObject InitBlockRanking()
    {
        if (_blockRankingPrefab == null)
        {
            // Loaded on first use and reused for every later block.
            _blockRankingPrefab = (GameObject) Singleton<ResourcesManager>.Instance.GetResources("Prefabs/Ranking/BlockRanks");
        }

        var blockRanking = Instantiate(_blockRankingPrefab, _blockRankingPrefab.transform.position, _blockRankingPrefab.transform.rotation);
        // Passing false keeps the prefab's local position, rotation and scale relative to the
        // scroll content.
        blockRanking.transform.SetParent(scrollContentFitter.gameObject.transform, false);
        return blockRanking;
    }

    private static ListViewSimple InitListViewRanking(GameObject blockRanking)
    {
        var listViewRanking = blockRanking.GetComponent<ListViewSimple>();
        listViewRanking.InitProperties();
        return listViewRanking;
    }

    /// <summary>
    /// Fills every type/scope list from the manager's current group, then re-shows the current view
    /// through the layout path with no transition and syncs the toggles.
    /// </summary>
    private void CreateRankingViews()
    {
        foreach (RankingDataManager.RankType type in Enum.GetValues(typeof(RankingDataManager.RankType)))
        {
            var listRankGroup = rankingManager.GetCurrentRankGroup(type);
            foreach (RankGroup.RankScope scope in Enum.GetValues(typeof(RankGroup.RankScope)))
            {
                AddRanks(_listViewRankingList[GetListIndex(type, scope)], listRankGroup.GetRanks(scope));
            }
        }
        ShowRankingList(_currentRankType, _currentRankScope, true);
        SetToggle(_currentRankType, _currentRankScope);
    }

    /// <summary>
    /// ShowRankingList is always called on its layout path here; isReset only decides whether the
    /// toggles are resynced.
    /// </summary>
    private void ShowRanking(RankingDataManager.RankType rankType, RankGroup.RankScope rankScope, bool isReset)
    {
        ShowRankingList(rankType, rankScope, true);
        if (isReset)
        {
            SetToggle(rankType, rankScope);
        }
    }

    /*
     * Add ranks of a rank group to given listViewRanking 
     */
    private void AddRanks(ListViewSimple listViewRanking, List<Rank> rankList)
    {
        if (listViewRanking == null) return;
        // Clearing comes before the empty check, so a group with no ranks leaves an empty list
        // instead of stale items.
        listViewRanking.ClearList();
        if (rankList.Count == 0) return;
        // Registered before adding so each created item is filled by OnRankAdded.
        listViewRanking.SetOnAddedEvent(OnRankAdded);
        foreach (Rank rank in rankList)
        {
            listViewRanking.AddToList(GetPrefabNameFromRank(rank), rank);
        }
    }

    /// <summary>
    /// Ranks 1 to 3 always get their podium prefab, even for the current user; other ranks get
    /// "Self" when gcId matches the current user's id. For example, rank 5 with the user's own id
    /// gives "Prefabs/Ranking/RankSelf".
    /// </summary>
    private static string GetPrefabNameFromRank(Rank rank)
    {
        var prefabName = "Prefabs/Ranking/Rank";
        switch (rank.rank)
        {
            case 1:
                prefabName += "No1";
                break;
            case 2:
                prefabName += "No2";
                break;
            case 3:
                prefabName += "No3";
                break;
            default:
                if (rank.gcId == Singleton<UserManager>.Instance.CurrentGc().id)
                {
                    prefabName += "Self";
                }
                else
                {
                    prefabName += "General";
                }
                break;
        }
        return prefabName;
    }

    /// <summary>
    /// Binds the Rank passed as data to the spawned item and logs analytics on every click of it;
    /// order is not used.
    /// </summary>
    private static void OnRankAdded(GameObject gameObject, object data, int order)
    {
        var rank = data as Rank;
        var rankItem = gameObject.GetComponent<RankItem>();
        rankItem.SetRank(rank);
        rankItem.AddRankItemClickedListener(() =>
            Singleton<AnalyticsManager>.Instance.Log(RankingEvents.ClickRank()));
    }
    
    private void ShowRankingList(RankingDataManager.RankType rankType, RankGroup.RankScope rankScope, bool isInit = false)
    {
        // Layout path: activates only the chosen block, places it in slot 1 and refits every
        // content block.
        if (isInit)
        {
            foreach (RankingDataManager.RankType rt in Enum.GetValues(typeof(RankingDataManager.RankType)))
            {
                foreach (RankGroup.RankScope rs in Enum.GetValues(typeof(RankGroup.RankScope)))
                {
                    if (rt == rankType && rs == rankScope)
                    {
                        _blockRankingRectList[GetListIndex(rt, rs)].gameObject.SetActive(true);
                    }
                    else
                    {
                        _blockRankingRectList[GetListIndex(rt, rs)].gameObject.SetActive(false);
                    }
                }
            }
            SetCurrentRankView(rankType, rankScope);

            _contentBlocks[BlockRankingIdx] = _blockRankingRectList[GetListIndex(rankType, rankScope)];
            scrollContentFitter.FitContentBlocks(_contentBlocks, ContentPaddingTopPercent, ContentPaddingBottomPercent);
        }
        else
        {
            // Switching to the view already shown does nothing, so repeated toggle events do not
            // replay a transition.
            if (_currentRankType == rankType && _currentRankScope == rankScope) return;
            // The effect must be taken before the state update, because it compares the new scope
            // with the current one.
            var switchEffect = GetSwitchEffect(rankType, rankScope);
            SetCurrentRankView(rankType, rankScope);
            scrollContentFitter.ReplaceContentBlock(_contentBlocks,
                _blockRankingRectList[GetListIndex(rankType, rankScope)], BlockRankingIdx, switchEffect);
        }
    }

    /// <summary>
    /// A scope change slides in from the bottom; with the same scope, moving to Territory slides
    /// from the left and any other type from the right.
    /// </summary>
    private ScrollContentFitter.ReplaceEffect GetSwitchEffect(
        RankingDataManager.RankType newRankType, RankGroup.RankScope newRankScope)
    {
        return _currentRankScope != newRankScope
            ? ScrollContentFitter.ReplaceEffect.SlideFromBottom
            : (newRankType == RankingDataManager.RankType.Territory
                ? ScrollContentFitter.ReplaceEffect.SlideFromLeft
                : ScrollContentFitter.ReplaceEffect.SlideFromRight);
    }

    private void AddToggleListeners()
    {
        toggleTerritoryRank.onValueChanged.AddListener(OnToggleTerritoryValueChanged);
        toggleAnswerRank.onValueChanged.AddListener(OnToggleAnswerValueChanged);
        toggleWorldSelfRank.onValueChanged.AddListener(OnToggleWorldSelfValueChanged);
    }

    /// <summary>
    /// Contest type leaves the toggles alone, since they are hidden in contest courses. Setting
    /// isOn can fire the listeners, but the current view has already been set, so their
    /// ShowRankingList calls find nothing to change.
    /// </summary>
    private void SetToggle(RankingDataManager.RankType rankType, RankGroup.RankScope rankScope)
    {
        if(rankType == RankingDataManager.RankType.Contest) return;
        var toWorld = rankScope == RankGroup.RankScope.World;
        var toTerritory = rankType == RankingDataManager.RankType.Territory;
        toggleTerritoryRank.isOn = toTerritory;
        toggleAnswerRank.isOn = !toTerritory;
        toggleWorldSelfRank.isOn = toWorld;
    }
    
    /// <summary>
    /// Off events are ignored, so only the toggle that turns on drives the switch.
    /// </summary>
    private void OnToggleTerritoryValueChanged(bool value)
    {
        if (IsPanelHidden) return;
        if (value == false) return;
        ShowRankingList(RankingDataManager.RankType.Territory, _currentRankScope);
        Singleton<AnalyticsManager>.Instance.Log(RankingEvents.ClickTerritoryRanking());
    }

    private void OnToggleAnswerValueChanged(bool value)
    {
        if (IsPanelHidden) return;
        if (value == false) return;
        ShowRankingList(RankingDataManager.RankType.Answer, _currentRankScope);
        Singleton<AnalyticsManager>.Instance.Log(RankingEvents.ClickAnswerRanking());
    }

    /// <summary>
    /// Both states act: on shows World scope and off shows Self scope, keeping the current type.
    /// </summary>
    private void OnToggleWorldSelfValueChanged(bool value)
    {
        if (IsPanelHidden) return;
        Singleton<AnalyticsManager>.Instance.Log(value
            ? RankingEvents.ClickTopPlayers()
            : RankingEvents.ClickShowMyRank());
        var toRankScope = value ? RankGroup.RankScope.World : RankGroup.RankScope.Self;
        ShowRankingList(_currentRankType, toRankScope);
    }

    private void InitRankGroupDropDownList()
    {
        AddRankGroupDropDownListListeners();
    }

    private void AddRankGroupDropDownListListeners()
    {
        if(dropDownList == null) return;
        dropDownList.SetOnSelectedChangeEvent(OnDropDownListSelectedChanged);
        dropDownList.AddBtnOpenMenuListener(()=>
            Singleton<AnalyticsManager>.Instance.Log(RankingEvents.ClickClassDropDownTriangle()));
        dropDownList.AddBtnSelectedListener(()=>
            Singleton<AnalyticsManager>.Instance.Log(RankingEvents.ClickClassDropDown()));
        dropDownList.AddBtnConfirmListener(()=>
            Singleton<AnalyticsManager>.Instance.Log(RankingEvents.ClickClassMenuConfirm()));
        dropDownList.AddBtnBackListener(()=>
            Singleton<AnalyticsManager>.Instance.Log(RankingEvents.ClickClassMenuBack()));
    }

    private void PrepareRankingList()
    {
        // A contest course opens on the Contest type, any other course on Territory, both in World
        // scope.
        var isContest = Singleton<CourseManager>.Instance.CurrentCourse.IsContest;
        var firstRankType = isContest ? RankingDataManager.RankType.Contest : RankingDataManager.RankType.Territory;
        var firstRankScope = RankGroup.RankScope.World;
        SetCurrentRankView(firstRankType, firstRankScope);
        
        // Must exist before CreateRankingViews, which writes slot 1 and fits these blocks.
        _contentBlocks = new[]
        {
            _blockControlRect,
            _blockRankingRectList[GetListIndex(_currentRankType, _currentRankScope)]
        };

        CreateRankingViews();
        CreateRankGroupDropDownListItems();
        ShowRanking(firstRankType, firstRankScope, true);

        // Territory and answer toggles are shown only outside contests.
        toggleTerritoryRank.gameObject.SetActive(!isContest);
        toggleAnswerRank.gameObject.SetActive(!isContest);
    }
    
    private void CreateRankGroupDropDownListItems()
    {
        if(dropDownList != null)
            dropDownList.CreateDropDownList(rankingManager.GetRankGroupsNameList().Select(n=>(object)n).ToList(),
                rankingManager.CurrentRankGroupName, "Prefabs/Ranking/DropDownMenuItem");
    }

    /// <summary>
    /// Rebuilds all lists after the manager loads the selected group, keeping the current type and
    /// scope without resetting toggles. The finally block hides the modals even if loading throws.
    /// </summary>
    private async void OnDropDownListSelectedChanged(object selectedObj)
    {
        Singleton<AnalyticsManager>.Instance.Log(RankingEvents.ChangeClass());
        var selectedName = selectedObj as string;
        Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes, "", ModalFactory.HasProgress.No, 1f);
        try
        {
            await rankingManager.SelectRankGroup(selectedName);
            CreateRankingViews();
            ShowRanking(_currentRankType, _currentRankScope, false);
        }
        finally
        {
            Singleton<ModalFactory>.Instance.HideAllModals(true);
        }
    }

    private void Start()
    {
        // Base setup runs first; the blocks, toggle listeners and dropdown listeners follow, and a
        // later slide-in relies on the lists built here.
        init();
        InitRankingPanel();
        AddToggleListeners();
        InitRankGroupDropDownList();
    }

    /// <summary>
    /// Shows the loading modal, which OnPanelSlidedIn hides, and hides the scroll content until
    /// PrepareRankingList has filled it.
    /// </summary>
    protected override async UniTask BeforePanelSlidedIn()
    {
        Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes, "", ModalFactory.HasProgress.No, 1f);
        await rankingManager.RefreshRankings();
        scrollContentFitter.gameObject.SetActive(false);
    }

    protected override bool IsMapPanel()
    {
        return true;
    }

    protected override void OnPanelSlidedIn()
    {
        base.OnPanelSlidedIn();
        // Contest viewers see a tip instead of rankings; closing it slides the panel out and hides
        // the loading modal, and no lists are built.
        if (rankingManager.IsContestViewer)
        {
            void Callback()
            {
                PanelSlideOut();
                Singleton<ModalFactory>.Instance.HideLoadingModal();
            }
            Singleton<ModalFactory>.Instance.ShowTip(I2.Loc.ScriptLocalization.Get("Contest/IsContestViewer"), Callback);
            return;
        }
        
        PrepareRankingList();
        scrollContentFitter.gameObject.SetActive(true);
        Singleton<ModalFactory>.Instance.HideLoadingModal();
    }

    public override void TogglePanel()
    {
        base.TogglePanel();
        // After the toggle, a now-hidden panel also runs OnMapBackReceiver.
        if (IsPanelHidden)
        {
            OnMapBackReceiver();
        }
    }
    
    protected override void PanelSlideOut()
    {
        base.PanelSlideOut();
        if(dropDownList != null) dropDownList.Hide();
        // Lists are emptied on every slide-out and rebuilt by CreateRankingViews on the next
        // slide-in.
        foreach (var listViewRanking in _listViewRankingList)
        {
            listViewRanking.ClearList();
        }
    }
}
