/*
 * Slides a user info panel and two ropes down from one screen height above their scene positions,
 * bounces them, and slides them back up; its buttons log analytics and open the profile, message,
 * ranking and mode panels. Start records the rest positions and parks everything above the screen.
 * Showing is done directly, but hiding goes through the MapMenu back command, whose receiver
 * (HideInfo) is registered each time the panel is shown. While an animation runs, _isSliding makes
 * TogglePanel ignore calls, and IsPanelHidden changes only after the animations finish.
 */
using System;
using Valderix.AnalyticsEvents;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;

public class UserInfo : MonoBehaviour
{
    public GameObject ropeL;
    public GameObject ropeR;
    public GameObject infoPanel;

    public Button btnProfile;
    public Button btnMessage;
    public Button btnMonster;
    public Button btnRanking;
    public Image imgAlertMsg;
    public Button btnMode;
    /// <summary>
    /// Set at the start of ShowInfo and HideInfo and cleared only after their awaited animations
    /// complete.
    /// </summary>
    private bool _isSliding = false;

    /// <summary>
    /// The bounce overshoot is Screen.height / intenseRatio above rest, e.g. 1080 / 20 = 54 units
    /// with the default.
    /// </summary>
    public float intenseRatio = 20f;
    
    // Show time config
    public float showTime = 0.3f;
    /// <summary>
    /// Delays before each rope starts in PanelIn; the panel has no delay, so with the defaults the
    /// panel starts at 0 s, the left rope at 0.15 s and the right rope at 0.3 s.
    /// </summary>
    public float ropeLShowTime = 0.15f;
    public float ropeRShowTime = 0.3f; 
    /// <summary>
    /// Used twice per bounce: once up to the overshoot and once back down.
    /// </summary>
    public float bounceTime = 0.1f; 
    
    private Vector3 _origPosition;
    private Vector3 _origPositionRl;
    private Vector3 _origPositionRr;

    private Vector3 _intensePositionUp;
    private Vector3 _intensePositionRlUp;
    private Vector3 _intensePositionRrUp;

    private Vector3 _hidePosition;
    private Vector3 _hidePositionRl;
    private Vector3 _hidePositionRr;
    
    /// <summary>
    /// Starts true to match InitialPositions, which parks everything off screen.
    /// </summary>
    public bool IsPanelHidden { get; private set; } = true;

   private RankingPanel _rankingPanel;
   public MessagePanel messagePanel;
   public ModeSwitch modeSwitchPanel;

    // Use this for initialization
    private void Start()
    {
        // Runs before anything moves, so the captured rest positions are the scene layout
        // positions.
        InitialPositions();

        if (btnProfile != null)
            btnProfile.onClick.AddListener(() =>
            {
                Singleton<AnalyticsManager>.Instance.Log(HexagonMapEvents.ClickUserInfoProfile());
                Singleton<ModalPanelFactory>.Instance.ShowUserInfoPanel();
            });

        if (btnMessage != null)
            btnMessage.onClick.AddListener(() =>
            {
                Singleton<AnalyticsManager>.Instance.Log(HexagonMapEvents.ClickUserInfoMessage(), AnalyticsLoggerConfig.All);
                if (messagePanel != null)
                {
                    messagePanel.TogglePanel();
                }
            });

        if (btnMonster != null)
            btnMonster.onClick.AddListener(() =>
            {
                Singleton<AnalyticsManager>.Instance.Log(HexagonMapEvents.ClickUserInfoMonsters());
            });

        if (btnRanking != null)
            btnRanking.onClick.AddListener(() =>
            {
                Singleton<AnalyticsManager>.Instance.Log(HexagonMapEvents.ClickUserInfoRanking());
                // The ranking panel is created on the first click only, under the transform of the
                // CanvasRanking resource; later clicks reuse and toggle the same instance.
                if (_rankingPanel == null)
                {
                    var panelRanking = Instantiate(Singleton<ResourcesManager>.Instance.GetResources("Prefabs/Ranking/PanelRanking") as GameObject,
                            (Singleton<ResourcesManager>.Instance.GetResources("CanvasRanking") as GameObject).transform) as GameObject;
                    _rankingPanel = panelRanking.GetComponent<RankingPanel>();
                }
                _rankingPanel.TogglePanel();
            });

        if (btnMode != null)
            btnMode.onClick.AddListener(() =>
            {
                Singleton<AnalyticsManager>.Instance.Log(HexagonMapEvents.ClickUserInfoMode());
                if (modeSwitchPanel != null)
                    modeSwitchPanel.TogglePanel();
            });
        
        // Paired with the removal in OnDestroy so the callback is not kept after this object is
        // gone.
        Singleton<MessageCenter>.Instance.AddOnMessageUpdatedCallback(CheckAlertsMessage);
    }

    private void OnDestroy()
    {
        Singleton<MessageCenter>.Instance.RemoveOnMessageUpdatedCallback(CheckAlertsMessage);
    }

    public void TogglePanel()
    {
        if (_isSliding)
            return;

        if (IsPanelHidden)
        {
            ShowInfo();
        }
        else
        {
            // Hiding runs through the back command, which invokes the receiver ShowInfo
            // registered, i.e. HideInfo.
            Singleton<MapMenu>.Instance.backCommandInvoke.ExecuteNext();
        }
    }

    public void OnMapBackReceiver()
    {
        // Called from ShowInfo on every show, so the back handler is in place before the panel can
        // be closed.
        Singleton<MapMenu>.Instance.OnBackReceiver(HideInfo);
    }

    public async void HideInfo()
    {
        _isSliding = true;
        // Pops the entry ShowInfo pushed; the map renderer is turned back on only when no other UI
        // remains on the stack.
        Singleton<MapSceneManager>.Instance.RemoveUiStack();
        if (Singleton<MapSceneManager>.Instance.IsUiStackEmpty())
        {
            Singleton<MapSceneManager>.Instance.SwitchMapRenderer(true);
        }
        // The panel and left-rope moves are not awaited; all three use showTime, so awaiting the
        // right rope stands in for all of them.
        Singleton<AnimationUtil>.Instance.AnimateMove(infoPanel.transform.position, _hidePosition, showTime, UpdateInfoPanel);
        Vector3 ropelPosition = ropeL.transform.position;
        Singleton<AnimationUtil>.Instance.AnimateMove(ropelPosition, _hidePositionRl, showTime, UpdateInfoRopeL);
        await Singleton<AnimationUtil>.Instance.AnimateMove(ropeR.transform.position, _hidePositionRr, showTime, UpdateInfoRopeR);

        Singleton<MapMenu>.Instance.ShowBtnMore(true);

        _isSliding = false;
        IsPanelHidden = true;
    }

    private void CheckAlertsMessage()
    {
        imgAlertMsg.gameObject.SetActive(Singleton<MessageCenter>.Instance.HasNewMessages());
    }

    // =============================
    // Methods for Show / Hide
    // =============================
    #region Show and Hide

    /// <summary>
    /// Set Position for each element, and set Panel to start position
    /// </summary>
    private void InitialPositions()
    {
        // Keep origin position
        _origPosition = infoPanel.transform.position;
        _origPositionRl = ropeL.transform.position;
        _origPositionRr = ropeR.transform.position;

        // Calculate each position
        _intensePositionUp = new Vector3(_origPosition.x, _origPosition.y + Screen.height / intenseRatio, _origPosition.z);
        _intensePositionRlUp = new Vector3(_origPositionRl.x, _origPositionRl.y + Screen.height / intenseRatio, _origPositionRl.z);
        _intensePositionRrUp = new Vector3(_origPositionRr.x, _origPositionRr.y + Screen.height / intenseRatio, _origPositionRr.z);
        // Hidden positions are one full screen height above rest, e.g. y 500 becomes 1580 at
        // height 1080.
        _hidePosition = new Vector3(_origPosition.x, _origPosition.y + Screen.height, _origPosition.z);
        _hidePositionRl = new Vector3(_origPositionRl.x, _origPositionRl.y + Screen.height, _origPositionRl.z);
        _hidePositionRr = new Vector3(_origPositionRr.x, _origPositionRr.y + Screen.height, _origPositionRr.z);

        // Move info panel to start position
        infoPanel.transform.position = _hidePosition;
        ropeL.transform.position = _hidePositionRl;
        ropeR.transform.position = _hidePositionRr;
    }

    /// <summary>
    /// Show Info Panel with animation
    /// </summary>
    private async void ShowInfo()
    {
        _isSliding = true;
        Singleton<MapMenu>.Instance.ShowBtnMore(false);
        // Locks the back command for the duration of the show, so HideInfo cannot start
        // mid-animation; unlocked at the end.
        Singleton<MapMenu>.Instance.backCommandInvoke.AnimLock();
        OnMapBackReceiver();
	    
	    // Waits for all three sequences including their delays; with the defaults the right rope
	    // finishes last, at 0.3 + 0.3 + 0.1 + 0.1 = 0.8 s.
	    await UniTask.WhenAll
            (
               PanelIn(infoPanel, _origPosition, _intensePositionUp, UpdateInfoPanel),
               PanelIn(ropeL, _origPositionRl, _intensePositionRlUp, UpdateInfoRopeL, ropeLShowTime),
               PanelIn(ropeR, _origPositionRr, _intensePositionRrUp, UpdateInfoRopeR, ropeRShowTime)
            );

        _isSliding = false;
        IsPanelHidden = false;
        Singleton<MapSceneManager>.Instance.AddUiStack();
        Singleton<MapSceneManager>.Instance.SwitchMapRenderer(false);
        Singleton<MapMenu>.Instance.backCommandInvoke.AnimUnLock();
    }

    /// <summary>
    /// Delays if asked, moves to the rest position, rises to the overshoot and drops back; any
    /// exception is shown as a tip, so the combined wait in ShowInfo still completes.
    /// </summary>
    private async UniTask PanelIn(GameObject go, Vector3 target, Vector3 intenseUp, Action<Vector3> update, float delayTime = 0f)
    {
        try
        {
            if (delayTime > 0) 
            {await UniTask.Delay(TimeSpan.FromSeconds(delayTime));}
            // Refreshes the message alert badge once per call, so three times for each show.
            CheckAlertsMessage();
            // Every step starts from the object's current position, so each continues from where
            // the previous one ended.
            await Singleton<AnimationUtil>.Instance.AnimateMove(go.transform.position, target, showTime, update);
            await Singleton<AnimationUtil>.Instance.AnimateMove(go.transform.position, intenseUp, bounceTime, update);
            await Singleton<AnimationUtil>.Instance.AnimateMove(go.transform.position, target, bounceTime, update);
        }
        catch (Exception e)
        {
            Singleton<ModalFactory>.Instance.ShowTip(e.ToString());
        }
    }

    /// <summary>
    /// Callbacks that apply each interpolated position from AnimateMove to the matching object.
    /// </summary>
    private void UpdateInfoPanel(Vector3 position) => infoPanel.transform.position = position;
    private void UpdateInfoRopeL(Vector3 position) => ropeL.transform.position = position;
    private void UpdateInfoRopeR(Vector3 position) => ropeR.transform.position = position;

    #endregion
}
