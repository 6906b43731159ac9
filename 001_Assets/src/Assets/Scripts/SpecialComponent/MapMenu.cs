/*
 * Runs the map screen's menu UI: the back button and its stack of back commands, the drop-down top
 * menu with its scale animation, the buttons that switch to other screens, and the nickname,
 * money, power, avatar and alert displays. Start wires every button, hides the top menu and
 * subscribes to message and mission notifications, which OnDestroy unsubscribes. Back commands are
 * pushed through OnBackReceiver or OnBackReceiverAsync, which also reveal the back button; running
 * the last command hides it again. Drop-menu buttons start a screen opener and toggle the menu
 * together, guarded by _isOpeningIcon and the back-command animation lock.
 */
using System;
using System.Linq;
using Valderix;
using AnalyticsEvents = Valderix.AnalyticsEvents;
using DG.Tweening;
using I2.Loc;
using TMPro;
using TouchScript.Gestures;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

public class MapMenu : Singleton<MapMenu> {
    /// <summary>
    /// Start replaces this instance with a new one and subscribes OnFinalBackCommandExecuted to the
    /// new one, so only commands added after Start reach the instance that hides the back button
    /// when emptied.
    /// </summary>
    public CommandInvoke<ICommand> backCommandInvoke { get; private set; } = new CommandInvoke<ICommand>();
    
    /// <summary>
    /// Seconds of delay before a screen switch, and the bounce duration of the avatar image.
    /// </summary>
    private const float ButtonReactTime = 0.1f;

    public Button btnBack;
    public Button btnBackToMyLand;
    public Button btnChooseContent;
    public Button btnShop;
    public Button btnFriends;
    public Button btnMore;
    public Button btnMission;
    public Button btnSignal;
    public Button btnForge;
    public Button btnCloseMore;

    public Text textNickname;
    public TMP_Text textMoney;
    public Button btnAvatar;
    public Image imgAvatar;
    public ValueBar powerBar;
    public Image imgAlertOnAvatar;
    public Image imgAlertOnRotation;
    public Image imgAlertOnMission;
    public Image imgMoreTitle;
    public Sprite spriteBtnMoreTw;
    public Sprite spriteBtnMoreCn;
    public Sprite spriteBtnMoreEn;

    public UserInfo info;
    public BackpackPanel backpackPanel;

    public ParticleSystem coinSpray;
    public GameObject topMenuPanel;
    public GameObject menuPanel;
    public GameObject uiCover;
    public PanelStaticMessage panelStaticMessage;

    /// <summary>
    /// Set while OpenDropMenuIcon is running, so a second menu button press is ignored until the
    /// first opener and menu toggle finish.
    /// </summary>
    private bool _isOpeningIcon;
    /// <summary>
    /// Drop-menu state, flipped by ToggleDropMenu only after BounceMenu finishes, so BounceMenu
    /// always sees the state from before the toggle.
    /// </summary>
    private bool _isOpen;
    /// <summary>
    /// Set for the whole of BounceMenu, including its frame wait and 0.3 s tween, so toggles
    /// arriving meanwhile are dropped.
    /// </summary>
    private bool _isBouncing;
    private bool _isRotating;
    private readonly float _switchingSeconds = 0.1f;
    private readonly float _openRotation = 90f;
    private readonly float _closeRotation = 0f;
    /// <summary>
    /// Set when the map-to-main-menu back command is registered and cleared only after that command
    /// has switched screens, so repeated calls do not stack duplicate commands.
    /// </summary>
    private bool _isEnable;

    /// <summary>
    /// The "#" custom format writes only significant digits, so a quota of 0 shows no digits at
    /// all.
    /// </summary>
    void UpdatePowerBar() {
        if (powerBar == null || Singleton<UserManager>.Instance.CurrentGc() == null) {
            return;
        }
        powerBar.SetProgressValueText(Singleton<UserManager>.Instance.CurrentGc().quota.ToString("#"));
    }

    /// <summary>
    /// Returns at once while an earlier registration is still pending, because _isEnable is reset
    /// only inside the registered action.
    /// </summary>
    public void OnMapBackReceiver() {
        if (_isEnable) {
            return;
        }

        _isEnable = true;
        OnBackReceiver(async () => {
            backpackPanel.Hide();
            Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.HexagonMapEvents.ClickBack(), null);
            await Singleton<ScenesController>.Instance.SwitchScreen("HexagonMap", "MainMenu");
            _isEnable = false;
        });
    }

    /// <summary>
    /// Wraps the action as a back command, pushes it, then shows the back button, which now finds
    /// at least one command queued.
    /// </summary>
    public void OnBackReceiver(Action action) {
        var backCommand = new BackCommandBase(action);
        backCommandInvoke.AddBackCommand(backCommand);
        ShowBtnBack();
    }
    
    /// <summary>
    /// The loading modal is shown when the back command runs, and it stays up while the caller's
    /// async action is awaited.
    /// </summary>
    public void OnBackReceiverAsync(Func<UniTask> asyncAction) {
        var backCommand = new BackCommandBase(async () => {
            Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes);
            await asyncAction();
        });
        backCommandInvoke.AddBackCommand(backCommand);
        ShowBtnBack();
    }

    public void BackCommandCurrentInvoke() {
        backCommandInvoke.ExecuteNext();
    }

    public void BackCommandToMap() {
        backCommandInvoke.ExecuteToIndex(1);
    }

    /// <summary>
    /// Does nothing if the button is already active or no back command is queued, so calling it
    /// with an empty stack leaves the button hidden.
    /// </summary>
    public void ShowBtnBack() {
        if (!btnBack.gameObject.activeSelf && backCommandInvoke.HasCommands) {
            btnBack.gameObject.SetActive(true);
        }

    }

    public void HideBtnBack() {
        if (btnBack.gameObject.activeSelf) {
            btnBack.gameObject.SetActive(false);
        }
    }

    void UpdateNickname() {
        if (textNickname == null || Singleton<UserManager>.Instance.CurrentGc() == null) {
            return;
        }
        textNickname.text = Singleton<UserManager>.Instance.currentUser.nickname;
    }

    void UpdateMoney() {
        if (textMoney == null){
            return;
        }
        if (Singleton<UserManager>.Instance.CurrentGc() == null) {
            return;
        }
        textMoney.text = Singleton<UserManager>.Instance.CurrentGc().money.ToString();
    }

    /// <summary>
    /// Hiding the menu also hides the back button; showing it restores the back button only when
    /// back commands are queued.
    /// </summary>
    public void SwitchMenuPanel(bool isShow, bool isShowBackToMyLand) {
        menuPanel.SetActive(isShow);
        btnBackToMyLand.gameObject.SetActive(isShowBackToMyLand);
        if (!isShow) {
            HideBtnBack();
            return;
        }
        ShowBtnBack();
    }

    private void Start() 
    {
        // Created before the button listeners below so that btnBack's click runs commands on this
        // instance.
        backCommandInvoke = new CommandInvoke<ICommand>();
        backCommandInvoke.OnFinalCommandExecuted.AddListener(OnFinalBackCommandExecuted);
        if (btnBack != null) {
            btnBack.onClick.AddListener(() => {
                backCommandInvoke.ExecuteNext();
            });
        }
        if (btnChooseContent != null) {
            btnChooseContent.onClick.AddListener(async () => {
                await OpenDropMenuIcon(OpenContentChoosePanel);
            });
        }
        if (btnShop != null) {
            btnShop.onClick.AddListener(async () => {
                await OpenDropMenuIcon (OpenShopPanel);
            });
        }
        if (btnForge != null) {
            btnForge.onClick.AddListener(async () => {
                await OpenDropMenuIcon (OpenForgePanel);
            });
        }
        if (btnFriends != null) {
            btnFriends.onClick.AddListener(async () => {
                await OpenDropMenuIcon (OpenFriendPanel);
            });
        }
        if (btnMission != null) {
            btnMission.onClick.AddListener(async () => {
                await OpenDropMenuIcon (OpenMissionPanel);
            });
        }
        if (btnMore != null) {
            btnMore.onClick.AddListener(async () => {
                await ToggleDropMenu();
            });
        }
        if(btnCloseMore != null){
            btnCloseMore.onClick.AddListener(async ()=>{
                await ToggleDropMenu();
            });
        }

        UpdateNickname();
        UpdateGcDataValues();
        // The top menu starts hidden to match _isOpen being false, so the first toggle opens it.
        topMenuPanel.SetActive(false);

        Singleton<MessageCenter>.Instance.AddOnMessageUpdatedCallback(OnMessageNotificationUpdated);
        Singleton<MissionCenter>.Instance.AddOnMissionUpdatedCallback(OnMissionNotificationUpdated);
    }

    /// <summary>
    /// Removes the same delegates Start added, so the message and mission singletons stop calling
    /// into this destroyed menu.
    /// </summary>
    private void OnDestroy() {
        Singleton<MessageCenter>.Instance.RemoveOnMessageUpdatedCallback(OnMessageNotificationUpdated);
        Singleton<MissionCenter>.Instance.RemoveOnMissionUpdatedCallback(OnMissionNotificationUpdated);
    }

    public void InitMapMenuSetting() {
        SettingPanelTopMenu();
    }

    public void CheckHasNewMessage() {
        imgAlertOnAvatar.gameObject.SetActive(Singleton<MessageCenter>.Instance.HasNewMessages());
    }

    /// <summary>
    /// Both the rotation and mission alert images follow the same new-mission flag.
    /// </summary>
    public void CheckHasNewMission() {
        imgAlertOnRotation.gameObject.SetActive(Singleton<MissionCenter>.Instance.HasNewMission);
        imgAlertOnMission.gameObject.SetActive(Singleton<MissionCenter>.Instance.HasNewMission);
    }

    /// <summary>
    /// A toggle while animating is ignored. Example: with the menu closed, BounceMenu shows and
    /// scales the panel to 1, then _isOpen becomes true.
    /// </summary>
    async UniTask ToggleDropMenu() {
        if (_isRotating || _isBouncing) { return; }
        await ToggleBounceMenu();
        _isOpen = !_isOpen;
    }

    private static async UniTask OpenMissionPanel() {
        Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.HexagonMapEvents.ClickUserInfoMissionBook(), null);
        await Singleton<MissionCenter>.Instance.OpenMissionPanel();
    }

    async UniTask ToggleBounceMenu() {
        if (!_isBouncing) {
            await BounceMenu();
        }
    }

    private void OnMessageNotificationUpdated() {
        CheckHasNewMessage();
    }

    private void OnMissionNotificationUpdated() {
        CheckHasNewMission();
    }

    private void OnFinalBackCommandExecuted()
    {
        HideBtnBack();
    }

    /// <summary>
    /// Language codes other than the three listed leave the current sprite unchanged.
    /// </summary>
    public void SetMoreTitleImg() {
        switch (Singleton<LanguageLoader>.Instance.CurrentLanguageCode) {
            case "zh-TW":
                imgMoreTitle.sprite = spriteBtnMoreTw;
                break;
            case "zh-CN":
                imgMoreTitle.sprite = spriteBtnMoreCn;
                break;
            case "en":
                imgMoreTitle.sprite = spriteBtnMoreEn;
                break;
        }
    }

    /// <summary>
    /// With no current course nothing changes. Each flag toggles the button's grandparent
    /// container, and Forge is hidden for contest courses.
    /// </summary>
    private void SettingPanelTopMenu() {
        if(Singleton<CourseManager>.Instance.CurrentCourse == null)
            return;

        GetPanelTopMenuButtonParent(btnSignal.transform).SetActive(Singleton<CourseManager>.Instance.CurrentCourse.IsEnableSignalButton);
        GetPanelTopMenuButtonParent(btnMission.transform).SetActive(Singleton<CourseManager>.Instance.CurrentCourse.IsShowMissionButton);
        GetPanelTopMenuButtonParent(btnFriends.transform).SetActive(Singleton<CourseManager>.Instance.CurrentCourse.IsEnableFriendSystem);
        GetPanelTopMenuButtonParent(btnChooseContent.transform).SetActive(Singleton<CourseManager>.Instance.CurrentCourse.IsShowChooseSectionsButton);
        GetPanelTopMenuButtonParent(btnForge.transform).SetActive(!Singleton<CourseManager>.Instance.CurrentCourse.IsContest);
    }

    /// <summary>
    /// Expects every top-menu button to sit two levels below the container it toggles.
    /// </summary>
    private GameObject GetPanelTopMenuButtonParent(Transform btn) {
        return btn.transform.parent.parent.gameObject;
    }

    /// <summary>
    /// Opening: the layout group is disabled, the back button is hidden and the title sprite is
    /// localized. Closing: the back button is shown if commands remain. After one frame the panel
    /// is activated only when opening and the layout is re-enabled. Cells are 190 wide, and 220
    /// high if Content has more than 6 children, else 260: for example, 7 children give 190×220.
    /// Then the first descendant scales to 1 or 0 over 0.3 s. Index 1 is used because
    /// GetComponentsInChildren returns the panel's own transform first.
    /// </summary>
    private async UniTask BounceMenu() {
        if (_isBouncing)
            return;

        _isBouncing = true;
        var more = _isOpen ? 0 : 1;

        if (_isOpen) {
            ShowBtnBack();
        }
        else {
            VerticalLayoutGroup LG = topMenuPanel.GetComponentInChildren<VerticalLayoutGroup>(true);
            LG.enabled = false;
            HideBtnBack();
            SetMoreTitleImg();
        }

        await UniTask.DelayFrame(1);
        topMenuPanel.SetActive(more == 1);
        VerticalLayoutGroup LG2 = topMenuPanel.GetComponentInChildren<VerticalLayoutGroup>(true);
        LG2.enabled = true;
        int height = topMenuPanel.FindChild("Content").gameObject.GetAllChild().Count > 6 ? 220 : 260;
        GridLayoutGroup GLG = topMenuPanel.GetComponentInChildren<GridLayoutGroup>(true);
        GLG.cellSize = new Vector2(190, height);
        await topMenuPanel.GetComponentsInChildren<Transform>(true)[1].gameObject.transform
                                .DOScale(Vector3.one * more, 0.3f).GetAwaiter();

        _isBouncing = false;
    }

    /// <summary>
    /// Analytics are logged before the availability check, so a press is logged even when only the
    /// unavailable tip appears. Friend data is refreshed before the screen switch.
    /// </summary>
    private static async UniTask OpenFriendPanel() {
        Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.HexagonMapEvents.ClickFriend(), null);
        if(Singleton<FriendsManager>.Instance.IsEnableFriendSystem()) {
            await Singleton<FriendsManager>.Instance.RefreshData();
            await Singleton<ScenesController>.Instance.SwitchScreen("HexagonMap", "PanelFriends");
        }
        else {
            Singleton<ModalFactory>.Instance.ShowTip(ScriptLocalization.Get("Course/FunctionNotAvailable"));
        }
    }

    /// <summary>
    /// Returns without setting the icon or adding the click listener if the button or current game
    /// data is missing. On click, the analytics event depends on whether the info panel is hidden
    /// before TogglePanel runs.
    /// </summary>
    public void UpdateAvatarIcon() {
        if (btnAvatar == null) {
            return;
        }
        if (Singleton<UserManager>.Instance.CurrentGc() == null) {
            return;
        }
        
        SetAvatarIcon();
        btnAvatar.onClick.AddListener(() => 
        {
            Singleton<AnalyticsManager>.Instance.Log((info.IsPanelHidden) ? AnalyticsEvents.HexagonMapEvents.ClickAvatar() : AnalyticsEvents.HexagonMapEvents.ClickUserInfoAvatar(), AnalyticsLoggerConfig.All);
            Singleton<EffectUtil>.Instance.Bounce(imgAvatar.gameObject, ButtonReactTime);
            backpackPanel.Hide();
            info.TogglePanel();
        });
    }

    /// <summary>
    /// The avatar sprite is the hex sprite for the current character's key.
    /// </summary>
    void SetAvatarIcon() {
        var avatarChara = Singleton<UserManager>.Instance.CurrentGc().Character();
        var charaSprite = Singleton<CharacterManager>.Instance.GetCharacterHexSprite(avatarChara.key);
        imgAvatar.sprite = charaSprite;
    }

    /// <summary>
    /// Shows a tip and stops if the course hides section choosing or quiz mode is active. Only a
    /// permitted press is logged, then the screen switches after ButtonReactTime.
    /// </summary>
    private static async UniTask OpenContentChoosePanel() {
        if(!Singleton<CourseManager>.Instance.CurrentCourse.IsShowChooseSectionsButton) {
            Singleton<ModalFactory>.Instance.ShowTip(ScriptLocalization.Get("Course/FunctionNotAvailable"));
            return;
        }

        if(Singleton<MissionCenter>.Instance.IsInQuizMode()) {
            Singleton<ModalFactory>.Instance.ShowTip(ScriptLocalization.Get("Mission/Tip/FinishQuizModeBeforeAction"));
            return;
        }

        Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.HexagonMapEvents.ClickChooseContent(), AnalyticsLoggerConfig.All);
        await UniTask.Delay(TimeSpan.FromSeconds(ButtonReactTime));
        await Singleton<ScenesController>.Instance.SwitchScreen("HexagonMap", "ContentChoose", true);
    }

    private static async UniTask OpenShopPanel() {
        Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.HexagonMapEvents.ClickShop(), null);
        await UniTask.Delay(TimeSpan.FromSeconds(ButtonReactTime));
        await Singleton<ScenesController>.Instance.SwitchScreen("HexagonMap", "Shop");
    }

    /// <summary>
    /// The opener is called first, so it runs until its first await before the loading modal, flag
    /// and lock are set. The menu toggle and opener are then awaited together, and the finally
    /// block releases the flag and lock even when either throws.
    /// </summary>
    private async UniTask OpenDropMenuIcon(Func<UniTask> openMenuIcon) {
        if(_isOpeningIcon)
            return;
        var openMenuIconTask = openMenuIcon();
        Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes);
        _isOpeningIcon = true;
        backCommandInvoke.AnimLock();

        try {
            await UniTask.WhenAll(ToggleDropMenu(),
                                  openMenuIconTask);
        }
        finally {
            backCommandInvoke.AnimUnLock();
            _isOpeningIcon = false;
        }
    }

    public void ShowBtnMore(bool show) {
        if (btnMore != null) {
            btnMore.gameObject.SetActive(show);
        }
    }

    public void UpdateGcDataValues()
    {
        UpdatePowerBar();
        UpdateMoney();
    }

    /// <summary>
    /// MinMaxCurve is a struct, so the edited curve must be written back to rateOverTime to take
    /// effect. Hiding skips the rate change and the sound and only deactivates the cover and spray.
    /// </summary>
    public void SetCoinSprayVisible(bool isVisible, float emissionRate = 30) {
        if (isVisible) {
            var emitter = coinSpray.emission;
            var minMaxCurve = emitter.rateOverTime;
            minMaxCurve.constantMax = emissionRate;
            emitter.rateOverTime = minMaxCurve;

            Singleton<AudioController>.Instance.PlayCoinSound();
        }

        uiCover.SetActive(isVisible);
        coinSpray.gameObject.SetActive(isVisible);
    }

    /// <summary>
    /// With messages, the panel is activated before being filled and started. Without them, it is
    /// stopped before being deactivated.
    /// </summary>
    public void UpdateStaticMessagePanel() {
        if (Singleton<StaticMessageManager>.Instance.HasMessages) {
            panelStaticMessage.gameObject.SetActive(true);
            panelStaticMessage.UpdateMessages(Singleton<StaticMessageManager>.Instance.StaticMessages);
            panelStaticMessage.StartShowing();
        }
        else {
            panelStaticMessage.StopShowing();
            panelStaticMessage.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A contest course returns with a tip before the try, so no analytics are logged. Otherwise
    /// forge data is refreshed before switching, any exception text is shown in a message modal,
    /// and the click is logged whether or not the switch succeeded.
    /// </summary>
    public async UniTask OpenForgePanel()
    {
        if(Singleton<CourseManager>.Instance.CurrentCourse.IsContest) {
            Singleton<ModalFactory>.Instance.ShowTip(ScriptLocalization.Get("Course/FunctionNotAvailable"));
            return;
        }

        try {
            await Singleton<ForgeManager>.Instance.RefreshForgeData();
            await Singleton<ScenesController>.Instance.SwitchScreen("HexagonMap", "Forge");
        }
        catch (Exception e) {
            Singleton<ModalFactory>.Instance.ShowMessage(e.ToString());
        }
        finally {
            Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.HexagonMapEvents.ClickForge(), AnalyticsLoggerConfig.All);
        }
    }
}
