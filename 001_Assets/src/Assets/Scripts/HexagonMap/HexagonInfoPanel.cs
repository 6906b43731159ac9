/*
 * Drives a sliding info panel for a selected map hexagon. ShowHexagonInfo reads the hexagon's
 * HexInfo and HexData, toggles the owner-dependent widgets only when the owner id changes, fills
 * bars, level, owner and team text, picks train or attack button sprites, lays out monster
 * buttons, then slides the panel in. Attack and train buttons share OnAtkOrTrain, which refreshes
 * selection data under a loading modal and routes to training for own land or attack otherwise,
 * each gated by having content or a mission. The outcome is read back from AttackManager by
 * ParseTryAttackResult. _panelStatus ignores show or hide requests made mid-slide, and Start must
 * run first because both return early while _panelRectTransform is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Valderix;
using AnalyticsEvents = Valderix.AnalyticsEvents;
using Valderix.Exceptions;
using Components.Misc;
using Controllers.Contents;
using DG.Tweening;
using DG.Tweening.CustomPlugins.Async;
using I2.Loc;
using Models.Contents;
using TMPro;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

public class HexagonInfoPanel : Singleton<HexagonInfoPanel> {
  /// <summary>
  /// Sliding lasts the whole tween, so ShowHexagonInfoPanel and HideHexagonInfoPanel drop any
  /// request that arrives mid-animation instead of queuing it.
  /// </summary>
  private enum PanelStatus {
    Hidden,
    Shown,
    Sliding
  }
  
  /// <summary>
  /// Seconds the HP bar takes to animate a decrease in HpBarAnimationDecrease.
  /// </summary>
  private const float BarChangeDuration = 1f;

  public Button btnAttack;

  public Button btnTrain;

  public Button btnBackpack;

  public Button btnMessage;

  public Button btnPlayer;
  
  public ValueBar expBar;

  public ValueBar hpBar;

  public TMP_Text landLevel;

  public Text landOwner;

  public TMP_Text labelAttackBtnText;

  public TMP_Text labelTrainBtnText;

  public TMP_Text labelBackpack;

  public TMP_Text labelMessage;

  public Text teamName;

  /// <summary>
  /// Shown only for own or wild land, together with the wider monster spacing set in
  /// AdjustInformationGroupSpacings.
  /// </summary>
  public GameObject[] monsterBridges;

  /// <summary>
  /// Fixed pool of monster slots; ShowMonsters fills the first monsters.Count of them and hides the
  /// rest.
  /// </summary>
  public Button[] btnMonsters;

  public Sprite btnAttackSprite;

  public Sprite btnCannotAttackSprite;

  public Sprite btnAttackPressedSprite;

  public Sprite btnCannotAttackPressedSprite;

  public Sprite btnTrainSprite;

  public Sprite btnCannotTrainSprite;

  public Sprite btnMessageSprite;
  
  public Sprite btnMessageDisableSprite;

  public BackpackPanel backpackPanel;

  public SendMessagePanel sendMessagePanel;

  public ModalTrainHint hintModalTrain;

  public HorizontalLayoutGroup panelMonstersGroup;

  public RectTransform rectPanelLandInformation;
  
  public GameObject panelMonsters;
  
  public GameObject btnWild;

  public Image expLevelMax;
  
  /// <summary>
  /// Duration of both the show and the hide slide; InitPanel passes 0 instead so the panel starts
  /// in its hidden pose with no visible motion.
  /// </summary>
  public float panelSlideSecond = 0.2f;

  /// <summary>
  /// SpriteState is a struct, so it is re-read from btnAttack before each edit and assigned back
  /// whole for the change to reach the button.
  /// </summary>
  SpriteState _btnAttackSpriteState;

  private PanelStatus _panelStatus;

  private RectTransform _panelRectTransform;
  
  /// <summary>
  /// Hexagon currently shown; every button handler reads it at click time, not at the time the
  /// panel was filled.
  /// </summary>
  private Hexagon _infoHexagon;

  /// <summary>
  /// Previous value of _infoHexagon, compared in CanRefresh to throttle map refreshes when the same
  /// hexagon is shown repeatedly.
  /// </summary>
  private Hexagon _lastHexagon;

  /// <summary>
  /// HexInfo that last set widget visibility; AdjustComponentsVisible skips its work when the next
  /// hexagon has the same owner_id.
  /// </summary>
  private HexInfo _lastHexInfo;
  
  /// <summary>
  /// Time the last map refresh was started from ShowHexagonInfo; read by CanRefresh.
  /// </summary>
  private DateTime _lastUpdateTime;
  
  private readonly ContentChooseRepository _chooseRepository = new ContentChooseRepository();

  private void InitPanel() {
    // Assumes the panel is a UI object; the cast throws if its transform is not a RectTransform.
    _panelRectTransform = (RectTransform) transform;
    // Zero-length tween snaps the panel to the hidden pose (pivot Y 1, anchored Y 0) before any
    // show call.
    ShowHideHexagonInfoPanel(_panelRectTransform, false, 0f).Forget();
    _panelStatus = PanelStatus.Hidden;
    SetPanelBtnText();
    panelMonsters.SetActive(false);
  }

  private void AddListeners() {
    AddBtnAttackListener();
    AddBtnTrainListener();
    AddBtnBackpackListener();
    AddBtnMessageListener();
    AddBtnPlayerListener();
    AddHintModalTrainListener();
  }

  void Start() {
    InitPanel();
    AddListeners();
    _btnAttackSpriteState = btnAttack.spriteState;
  }

  // called in Hexagon
  public async UniTask ShowHexagonInfo(Hexagon hexagon) {
    // A null hexagon leaves the panel and both hexagon fields untouched.
    if (hexagon == null) {
      return;
    }

    // Both fields are updated before the HexInfo null check, so a hexagon without HexInfo still
    // becomes the target of later button clicks.
    _lastHexagon = _infoHexagon;
    _infoHexagon = hexagon;
    HexInfo hexInfo = _infoHexagon.HexInfo;
    HexData hexData = _infoHexagon.HexData;
    if (hexInfo == null) {
      return;
    }
    
    // open other's user info 
    if (!hexData.isMine && !hexInfo.canFight && CanRefresh()) {
      _lastUpdateTime = DateTime.Now;
      MapManager.Instance.RefreshMap().Forget();
    }
    
    // show/hide comps
    await AdjustComponentsVisible(hexInfo, hexData);
    
    // reset display values
    if (expBar != null) {
      expBar.UpdateValueBar(hexInfo.currentExp, hexInfo.maxExp);
    }

    if (hpBar != null) {
      hpBar.UpdateValueBar(hexInfo.currentHp, hexInfo.maxHp);
    }

    if (landLevel != null) {
      // maxExp goes in as a string and SetLandLevelText converts it back to int to detect the
      // max-level value.
      SetLandLevelText(
          hexInfo.level.ToString(), 
          hexInfo.maxExp.ToString()
        );
    }

    if (landOwner != null) {
      landOwner.text = hexInfo.isWild ? ScriptLocalization.Get("Map/Wild") : hexInfo.ownerNickname;
    }

    // The team row is hidden for a null or empty team name, but the text is assigned either way.
    teamName.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(hexInfo.teamName));
      teamName.text = hexInfo.teamName;

    // button settings
    if (hexData.isMine) {
      labelTrainBtnText.text = ScriptLocalization.Get("Map/Train");
      btnTrain.image.sprite = hexInfo.canTrain ? btnTrainSprite : btnCannotTrainSprite;

      btnTrain.gameObject.SetActive(true);
      btnAttack.gameObject.SetActive(false);
    }
    else {
      labelAttackBtnText.text = ScriptLocalization.Get("Map/HexagonInfo/Btn/Attack");
      // During a tutorial the attack button looks active even when canFight is false.
      btnAttack.image.sprite = hexInfo.canFight || TutorialManager.Instance.IsDoingTutorial() ? 
        btnAttackSprite : btnCannotAttackSprite;

      // NOTE
      // Problem: In editor, even we specified the pressed sprite, the button still uses the default pressed sprite(btnFlatDefaultPressed.png). 
      // Cause: The button only caches the sprite state once at the beginning, and then show the cached pressed sprite each time button pressed. 
      // Solution: Get a new and up to date sprite state from button, and then  update the pressed sprite, and finally assign the whole new sprite state to the button.
      _btnAttackSpriteState = btnAttack.spriteState;
      _btnAttackSpriteState.pressedSprite = (hexInfo.canFight || TutorialManager.Instance.IsDoingTutorial()) ? 
        btnAttackPressedSprite : btnCannotAttackPressedSprite;
      btnAttack.spriteState = _btnAttackSpriteState;

      btnTrain.gameObject.SetActive(false);
      btnAttack.gameObject.SetActive(true);
    }
    
    // message button should be disabled if user owns this hex
    if (btnMessage != null) {
      // Messaging is disabled for the user's own or wild hexagons; the click handler repeats this
      // check.
      if (_infoHexagon.IsSelf || _infoHexagon.IsWild) {
        btnMessage.image.sprite = btnMessageDisableSprite;
        btnMessage.interactable = false;
      }
      else {
        btnMessage.image.sprite = btnMessageSprite;
        btnMessage.interactable = true;
      }
    }

    // show monsters
    ShowMonsters(hexInfo.monsters);
    
    // information panel settings
    await ShowHexagonInfoPanel();
  }

  /// <summary>
  /// async void, so callers cannot await it; the state becomes Hidden only after the tween ends,
  /// and the backpack is closed before sliding.
  /// </summary>
  public async void HideHexagonInfoPanel() {
    if (_panelRectTransform == null) {
      return;
    } 
    
    // A hide issued during a show slide is ignored, so the panel ends up shown.
    if (_panelStatus == PanelStatus.Hidden || _panelStatus == PanelStatus.Sliding) {
      return;
    }
    
    _panelStatus = PanelStatus.Sliding;
    if (backpackPanel != null) {
      backpackPanel.Hide();
    }

    await ShowHideHexagonInfoPanel(_panelRectTransform, false, panelSlideSecond);
    _panelStatus = PanelStatus.Hidden;
  }
  
  private static async UniTask ShowHideHexagonInfoPanel(RectTransform panel, bool isShow, float slideSeconds) {
    // Show tweens pivot Y to 0 and hide to 1 while anchored Y always goes to 0, so the slide comes
    // from the pivot moving the rect by its own height.
    float initPivotY = isShow ? 0f : 1f;

    // Both tweens are joined to run in parallel with OutExpo easing, and the await ends when the
    // sequence does.
    await DG.Tweening.DOTween.Sequence()
      .Join(panel.DOPivotY(initPivotY, slideSeconds).SetEase(Ease.OutExpo))
      .Join(panel.DOAnchorPosY(0f, slideSeconds).SetEase(Ease.OutExpo));
  }

  // for tutorial
  public void ClickBtnAttackTutorial(TutorialAttack tutorialAttack) {
    // The tutorial path skips the holiday, fighting, content and mission checks that OnAtkOrTrain
    // makes.
    if (_infoHexagon == null) { return; }
    if (btnAttack == null) { return; }
    
    btnAttack.gameObject.SetActive(true);
    
    int tryAttackHexHx = Convert.ToInt32(_infoHexagon.HexCoord.hx);
    int tryAttackHexHy = Convert.ToInt32(_infoHexagon.HexCoord.hy);
    
    tutorialAttack.HideCurrentStep();
    HandleLandAttackTutorial(tryAttackHexHx, tryAttackHexHy, tutorialAttack);
  }

  /// <summary>
  /// Only the five info buttons are toggled; monster buttons and btnWild are left as they are.
  /// </summary>
  public void DisableInfoButtons() {
    SetInfoButtonsInteractable(false);
  }

  public void EnableInfoButtons() {
    SetInfoButtonsInteractable(true);
  }

  /// <summary>
  /// Passes diffValue through unchanged and awaits hpBar's decrease animation over
  /// BarChangeDuration.
  /// </summary>
  public async UniTask HpBarAnimationDecrease(float diffValue) {
    await hpBar.ShowValueBarAnimationDecrease(diffValue, BarChangeDuration);
  }

  /// <summary>
  /// Forces the layout pass now, so sizes are current in this frame rather than at the end-of-frame
  /// layout update.
  /// </summary>
  private void RebuildPanelLandInformation() {
    LayoutRebuilder.ForceRebuildLayoutImmediate(rectPanelLandInformation);
  }

  private void AdjustInformationGroupSpacings(bool isMine) {
    // Own or wild land gets spacing 34 with bridges shown; another player's land gets 5 with
    // bridges hidden.
    panelMonstersGroup.spacing = isMine ? 34 : 5;
    foreach (var bridge in monsterBridges) {
      bridge.SetActive(isMine);
    }
  }

  private void SetLandLevelText(string lv, string maxExp) {
    // The max-level marker shows only when maxExp equals int.MaxValue, e.g. "2147483647" enables
    // it and "500" disables it; a value outside int range throws OverflowException.
    expLevelMax.enabled = Convert.ToInt32(maxExp) == int.MaxValue;
    landLevel.text = lv;
  }

  private void SetPanelBtnText() {
    // Fixed labels are set once here; the attack and train labels are set per hexagon in
    // ShowHexagonInfo.
    if (btnMessage != null) {
      labelMessage.text = ScriptLocalization.Get("Map/HexagonInfo/Btn/Messages");
    }
    
    if (btnBackpack != null) {
      labelBackpack.text = ScriptLocalization.Get("Map/HexagonInfo/Btn/Backpack");
    }
  }
  
  private async UniTask AdjustComponentsVisible(HexInfo hexInfo, HexData hexData) {
    // Visibility depends only on ownership, so two hexagons in a row with the same owner_id keep
    // the current layout and skip the owner refresh.
    if (_lastHexInfo != null && _lastHexInfo.owner_id == hexInfo.owner_id) {
      return;
    }

    _lastHexInfo = hexInfo;
    // True only for another player's non-wild land; only then is the player button shown and the
    // owner refreshed.
    var isRefreshNickNameHex = !hexData.isMine && !hexInfo.isWild;
    landOwner.gameObject.SetActive(!hexData.isMine);
    expBar.gameObject.SetActive(hexData.isMine);
    btnWild.SetActive(!hexData.isMine && hexInfo.isWild);
    btnPlayer.gameObject.SetActive(isRefreshNickNameHex);
    // Spacing uses hexData.isWild, while btnWild above uses hexInfo.isWild.
    AdjustInformationGroupSpacings(hexData.isMine || hexData.isWild);
    if (!isRefreshNickNameHex) {
      return;
    }
    // Refresh nickname
    await _infoHexagon.RefreshOwner();
  }

  private void AddBtnBackpackListener() {
    btnBackpack.onClick.AddListener(() => {
      Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.HexagonMapEvents.ClickBackpack(), null);
      backpackPanel.backpackFrame.ShowItemFrame();
    });
  }

  private void AddBtnMessageListener() {
    // Logs the click first, then repeats the own/wild guard from ShowHexagonInfo.
    btnMessage.onClick.AddListener(async () => {
      Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.HexagonMapEvents.ClickMessage(), AnalyticsLoggerConfig.All);
      
      if (_infoHexagon.IsSelf || _infoHexagon.IsWild) {
        return;
      }
      
      // re-enable Send Message UI anchoring
      sendMessagePanel.gameObject.SetActive(true);
      
      await sendMessagePanel.RefreshReceiver(_infoHexagon);
      sendMessagePanel.Show();
      MapMenu.Instance.HideBtnBack();
    });
  }

  private void AddBtnPlayerListener() {
    btnPlayer.onClick.AddListener(async () => {
      if (_infoHexagon.IsWild) { return; }
      var ownerId = _infoHexagon.HexInfo.owner_id;
      // Nothing happens for the user's own hexagon; otherwise a loading modal covers the owner
      // refresh before the info panel opens.
      if (ownerId == Singleton<UserManager>.Instance.currentUser.id) { return; }
      Singleton<ModalFactory>.Instance.ShowLoadingModal(
        ModalFactory.HasBackground.Yes, 
        "", 
        ModalFactory.HasProgress.No, 
        1f
      );
      await _infoHexagon.RefreshOwner();
      Singleton<ModalPanelFactory>.Instance.ShowOtherUserInfoPanel(_infoHexagon.GetOwner());
    });
  }

  private void AddBtnAttackListener() {
    // Attack and train share one handler; the route is chosen from hexData.isMine at click time,
    // not from which button was pressed.
    if (btnAttack != null) btnAttack.onClick.AddListener(OnAtkOrTrain);
  }

  private void AddBtnTrainListener() {
    if (btnTrain != null) btnTrain.onClick.AddListener(OnAtkOrTrain);
  }

  /// <summary>
  /// Either outcome marks training as known; confirming alone shows function tips after 0.2 s,
  /// while confirming and training goes straight into OnAtkOrTrain.
  /// </summary>
  private void AddHintModalTrainListener() {
    hintModalTrain.HintConfirmed.AddListener(ConfirmKnowHowToTrain);
    hintModalTrain.HintTrained.AddListener(ConfirmKnowAndTrain);
  }

  private static async void ConfirmKnowHowToTrain() {
    PreferenceManager.IsKnowLandCanTrain = true;
    await UniTask.Delay(TimeSpan.FromSeconds(0.2f));
    CheckShowFunctionTips();
  }

  private void ConfirmKnowAndTrain() {
    PreferenceManager.IsKnowLandCanTrain = true;
    OnAtkOrTrain();
  }
  
  private async void OnAtkOrTrain() {
    // Holiday mode, a missing hexagon and land already fighting are each checked before the
    // loading modal opens, so these exits leave no modal to hide.
    if (Singleton<UserManager>.Instance.CurrentGc().in_holiday_mode) {
      Singleton<ModalFactory>.Instance.ShowMessage(
        ScriptLocalization.Get("Map/UserInfo/ModeSwitch/ErrorHint/already_in_holiday_mode"), 
        TextAlignmentOptions.Center
        );
      return;
    }

    if (_infoHexagon == null) {
      return;
    }
    
    if (_infoHexagon.HexData.isFighting) {
      Singleton<ModalFactory>.Instance.ShowMessage(ScriptLocalization.Get("Map/Tip/LandIsFighting"), TextAlignmentOptions.Center);
      return;
    }

    // The catch covers Refresh and the setup below; the two handlers are async void and report
    // their own failures.
    try {
      Singleton<ModalFactory>.Instance.ShowLoadingModal(
        ModalFactory.HasBackground.Yes, 
        "", 
        ModalFactory.HasProgress.No, 
        1f
        );
      // Refreshes selection data so the checks below use current values; _infoHexagon is read
      // again afterwards because ShowHexagonInfo may replace it during the await.
      await HexagonSelectManager.Instance.Refresh();

      if (_infoHexagon == null) {
        return;
      }
      HexInfo hexInfo = _infoHexagon.HexInfo;
      HexData hexData = _infoHexagon.HexData;
      if (hexInfo == null || hexData == null) {
        return;
      }

      int tryAttackHexHx = Convert.ToInt32(_infoHexagon.HexCoord.hx);
      int tryAttackHexHy = Convert.ToInt32(_infoHexagon.HexCoord.hy);

      // Route to training or attack as needed
      if (hexData.isMine) {
        HandleLandTraining(tryAttackHexHx, tryAttackHexHy, hexInfo);
      }
      else {
        HandleLandAttack(tryAttackHexHx, tryAttackHexHy, hexInfo);
      }
    }
    catch {
      Singleton<ModalFactory>.Instance.HideLoadingModal();
    }
  }

  private bool HasContentOrMission() {
    // A contest course always counts as having content.
    if (CourseManager.Instance.CurrentCourse.IsContest) {
      return true;
    }
    ContentChoose content = _chooseRepository.GetContentChoose();
    bool hasDoingContent = content != null && content.HasDoingChapters;
    var hasMission = MissionCenter.Instance.HasOnGoingUnfinishedMission();
    // Tips: SHOULD NOT CHECK TEST MISSION
    return hasMission || hasDoingContent;
  }

  private static void ShowChooseContentOrMissionModal() {
    // Content courses get the choose-content text and the ContentChoose screen; others get mission
    // text, chosen by whether the current mission is finished, and the mission panel.
    bool isContent = CourseManager.Instance.CurrentCourse.IsShowChooseSectionsButton;

    string missionMessage = MissionCenter.Instance.IsCurrentMissionFinished() ? 
      ScriptLocalization.Get("Map/Tip/CompleteAndChooseMissionFirst") : ScriptLocalization.Get("Map/Tip/ChooseMissionFirst"); 
    
    string message = isContent ? ScriptLocalization
      .Get("Map/Tip/ChooseContentFirst") : missionMessage;
    
    // Modal just has confirm button for safety limit.
    Singleton<ModalFactory>.Instance.ShowTip(
      message,
      async () => {
        if (isContent) {
          await ScenesController.Instance.SwitchScreen("HexagonMap", "ContentChoose", true);
        }
        else {
          await MissionCenter.Instance.OpenMissionPanelWithCompletePopCheck();
        }
      },
      null,
      TextAlignmentOptions.TopLeft
    );
  }

  /// <summary>
  /// Exceptions from DoTrain go to ShowTryAttackFailedReason; on success ParseTryAttackResult reads
  /// the result AttackManager holds.
  /// </summary>
  private async void HandleLandTraining(int hexagonX, int hexagonY, HexInfo hexInfo) {
    // check mission or content 
    if (!HasContentOrMission()) {
      Singleton<ModalFactory>.Instance.HideLoadingModal();
      ShowChooseContentOrMissionModal();
      return;
    }
    
    Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.HexagonMapEvents.ClickTrain(), null);
    
    // attempt to train at the current location
    if (hexInfo.canTrain) {
      try {
        await AttackManager.Instance.DoTrain(hexagonX, hexagonY);
        ParseTryAttackResult();
      }
      catch (Exception e) {
        ShowTryAttackFailedReason(e);
      }
    }
    else {
      // With canTrain false, cantTrainMessage is shown and no request is made.
      ShowBattleFailReason(hexInfo.cantTrainMessage);
    }
  }
  
  private async void HandleLandAttack(int hexagonX, int hexagonY, HexInfo hexInfo) {
    // check mission or content 
    if (!HasContentOrMission()) {
      Singleton<ModalFactory>.Instance.HideLoadingModal();
      ShowChooseContentOrMissionModal();
      return;
    }
    
    Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.HexagonMapEvents.ClickAttack(), null);

    if (hexInfo.canFight) {
      // attempt to attack at the current location
      int attackMonsterId = hexInfo.monsters.Count > 0 ? hexInfo.hexMonsterIds[0] : -1;
      try {
        await AttackManager.Instance.DoAttack(hexagonX, hexagonY, attackMonsterId);
        ParseTryAttackResult();
      }
      catch (Exception e) {
        ShowTryAttackFailedReason(e);
      }
    }
    else {
      ShowBattleFailReason(hexInfo.cantFightMessage);
    }
  }
  
  private static void HandleLandAttackTutorial(int hexagonX, int hexagonY, TutorialAttack tutorialAttack) {
    // No checking for now...
    AttackManager.Instance.DoAttackTutorial(hexagonX, hexagonY, tutorialAttack);
    ParseTryAttackResult();
  }

  private static void ShowBattleFailReason(string reason) {
    Singleton<ModalFactory>.Instance.HideLoadingModal();
    Singleton<ModalFactory>.Instance.ShowMessage(
      reason,
      TextAlignmentOptions.Center
    );
  }

  private static async void ShowTryAttackFailedReason(Exception err) {
    Singleton<ModalFactory>.Instance.HideLoadingModal();
    // For QTypeNotSupportedException the pending attempt is given up and the map reloaded before
    // the error is shown; confirming the tip runs MapMenu's current back command.
    if (err is QTypeNotSupportedException) {
      await AttackManager.Instance.DoGiveUp();
      await MapManager.Instance.RefreshMap();
    }

    Singleton<ModalFactory>.Instance.ShowTip(
      err.Message,
      MapMenu.Instance.BackCommandCurrentInvoke,
      null,
      TextAlignmentOptions.TopLeft
    );
  }

  // Show monsters in land information

  private void ShowMonsters(List<Monster> monsters) {
    panelMonsters.SetActive(true);
    // No slots, or more monsters than slots, returns early and leaves the old buttons unchanged,
    // e.g. 3 slots and 4 monsters.
    if (btnMonsters.Length == 0 || monsters.Count > btnMonsters.Length) {
      return;
    }
    
    foreach (var monsterBtn in btnMonsters) {
      monsterBtn.gameObject.SetActive(false);
    }
    
    for (int i = 0; i < monsters.Count; i++) {
      btnMonsters[i].image.sprite = (Sprite) ResourcesManager.Instance
        .GetResources(PropsManager.Instance.GetPropImageData(monsters[i].id, true).ImagePath, typeof(Sprite));
      
      btnMonsters[i].gameObject.SetActive(true);
      // Clearing first stops each showing of a hexagon from stacking another handler on the same
      // slot.
      btnMonsters[i].onClick.RemoveAllListeners();
     
      // Copied to a local so the handler keeps this monster's id instead of reading the list at
      // click time.
      int monsterId = monsters[i].id;
      btnMonsters[i].onClick.AddListener(() => {
        // Reads _infoHexagon when clicked; own land offers to retrieve the monster, any other land
        // only shows a message.
        bool isSelf = _infoHexagon.IsSelf;
        if (isSelf) {
          Singleton<ModalFactory>.Instance.ShowConfirm(
            Modal.ConfirmType.YesNo,
            ScriptLocalization.Get("Map/UserInfo/RetrieveMonster"),
            () => { 
              PropsManager.Instance.TakeBackMonster(monsterId, _infoHexagon.HexCoord);
            },
            null,
            ScriptLocalization.Get("Map/UserInfo/Retrieve"),
            ScriptLocalization.Get("Map/UserInfo/NotRetrieve"),
            TextAlignmentOptions.Center,
            "#5ADB00",
            "#FF4D00"
          );
        } 
        else {
          Singleton<ModalFactory>.Instance.ShowMessage(
            ScriptLocalization.Get("Map/Tip/LandHasMonster"), 
            TextAlignmentOptions.Center
          );
        }
        Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.HexagonMapEvents.ClickMonster(), null);
      });
    }
  }

  private static void ParseTryAttackResult() {
    // The result is matched as an int. Success switches to AnswerQuestion without hiding the
    // loading modal here; the two failures hide it and show a message; any other value does
    // nothing.
    switch (Singleton<AttackManager>.Instance.GetTryAttackResult().Result) {
      case (int)TryAttackResult.AttackResult.Success:
        Singleton<ScenesController>.Instance.SwitchScreen("HexagonMap", "AnswerQuestion", false);
        break;
      case (int)TryAttackResult.AttackResult.FailNoQuota:
        Singleton<ModalFactory>.Instance.HideLoadingModal();
        Singleton<ModalFactory>.Instance.ShowMessage(
          ScriptLocalization.Get("Map/Tip/NoQuota"), 
          TextAlignmentOptions.Center);
        break;
      case (int)TryAttackResult.AttackResult.FailNoEnoughQ:
        Singleton<ModalFactory>.Instance.HideLoadingModal();
        Singleton<ModalFactory>.Instance.ShowMessage(
          ScriptLocalization.Get("Map/Tip/NoEnoughQ"), 
          TextAlignmentOptions.Center);
        break;
      default:
        return;
    }
  }
  
  private async UniTask ShowHexagonInfoPanel() {
    if (_panelRectTransform == null) {
      return;
    }

    // A show issued during a hide slide is dropped, so the panel stays hidden even though its
    // content was updated.
    if (_panelStatus == PanelStatus.Shown || _panelStatus == PanelStatus.Sliding) {
      return;
    }

    _panelStatus = PanelStatus.Sliding;
    // Rebuilt before sliding so the tween moves a correctly sized rect, and rebuilt again once
    // shown.
    RebuildPanelLandInformation();
    await ShowHideHexagonInfoPanel(_panelRectTransform, true, panelSlideSecond);
    _panelStatus = PanelStatus.Shown;
    RebuildPanelLandInformation();
    
    // The training hint applies only to own land that can train; it shows when the course enables
    // tutorials, no partner dialogue is open, training is not yet known, tutorials are not skipped
    // and none is running.
    if (!_infoHexagon.HexData.isMine || !_infoHexagon.HexInfo.canTrain) {
      return;
    }
    // Tip of training
    hintModalTrain.SetVisible(
      Singleton<CourseManager>.Instance.CurrentCourse.IsEnableTutorial
      && !Singleton<PartnerManager>.Instance.IsDialoguesShowing() 
      && !PreferenceManager.IsKnowLandCanTrain 
      && !Singleton<BuildConfig>.Instance.IsSkipTutorials()
      && !Singleton<TutorialManager>.Instance.IsDoingTutorial()
    );
    // Once training is known and no hint is visible, the HP and EXP bar function tips are checked
    // instead.
    if (PreferenceManager.IsKnowLandCanTrain && !hintModalTrain.IsVisible) {
      CheckShowFunctionTips();
    }
  }

  private bool CanRefresh() {
    // A different hexagon allows a refresh at once; the same one only after more than 1 s, e.g.
    // 0.5 s gives false and 1.2 s gives true.
    if (_lastHexagon != _infoHexagon) {
      return true;
    }
    return DateTime.Now.Subtract(_lastUpdateTime).TotalSeconds > 1;
  }

  private static void CheckShowFunctionTips() {
    FunctionTipManager functionTipManager = FunctionTipManager.Instance;
    // Tips are queued as a sequence with the HP bar before the EXP bar.
    List<GameObject> panelMapFunctions = new List<GameObject>();
    panelMapFunctions.Add(FunctionTipMap.HpBar());
    panelMapFunctions.Add(FunctionTipMap.ExpBar());
    functionTipManager.CheckAndShowFunctionTipSequence(panelMapFunctions);
  }

  
  private void SetInfoButtonsInteractable(bool isInteractable) {
    btnAttack.interactable = isInteractable;
    btnTrain.interactable = isInteractable;
    btnBackpack.interactable = isInteractable;
    btnMessage.interactable = isInteractable;
    btnPlayer.interactable = isInteractable;
  }
}
