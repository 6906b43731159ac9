/*
 * Drives the tutorial list in the help menu, showing the video and interactive-tutorial entries
 * only when the current course enables them. When either one finishes, a success modal appears
 * with a pet picture. Its back button returns to the list, and its exit button reactivates the
 * help modal the caller passed in. MapMenu's back button is hidden while a video or tutorial runs
 * and is shown again from the success modal's buttons.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class GameTutorialController : MonoBehaviour {
    private const string VideoSuccessedTip = "MainMenu/Tutorial/SuccessForVideo";
    private const string GeneralSuccessedTip = "MainMenu/Tutorial/SuccessForTutorial";
    private const string PathPetAvatar = "Images/Tutorial/pic_";

    private GameObject tutorialListParent;
    private GameObject tutorialSuccessedModal;
    private GameObject _modalHelp;
    [SerializeField]
    private CommonButton btnBack;
    [SerializeField]
    private CommonButton btnExit;
    [SerializeField]
    private Button btnItemVideo;
    [SerializeField]
    private Button btnItemTutorial;
    [SerializeField]
    private Text successedTip;
    [SerializeField]
    private Image petSprite;

    /// <summary>
    /// Listeners are bound and child objects looked up only on the first InitTutorialListView call,
    /// so reopening the list adds no duplicate listeners.
    /// </summary>
    private bool _isInit = false;

    public void InitTutorialListView(GameObject modalHelp) {
        if (!_isInit) {
            BindEvent();
        }
        _modalHelp = modalHelp;
        Init();
        tutorialListParent.SetActive(true);
    }

    private void BindEvent() {
        _isInit = true;
        // These lookups happen only here, so InitTutorialListView must run before any other method
        // touches tutorialListParent or tutorialSuccessedModal.
        tutorialListParent = gameObject.FindChild("TutorialsList");
        tutorialSuccessedModal = gameObject.FindChild("ModalTutorialSuccess");
        btnItemVideo.onClick.AddListener(PlayTutorialVideo);
        btnItemTutorial.onClick.AddListener(StartTutorial);
        btnBack.AddClick(OnBtnBackClick);
        btnExit.AddClick(OnBtnExitClick);
    }

    private void Init() {
        btnItemVideo.gameObject.SetActive(Singleton<CourseManager>.Instance.CurrentCourse.IsEnableCourseVideo);
        btnItemTutorial.gameObject.SetActive(Singleton<CourseManager>.Instance.CurrentCourse.IsEnableTutorial);
        // Each opening registers a MapMenu back action that hides the list again.
        Singleton<MapMenu>.Instance.OnBackReceiver(() => { tutorialListParent.SetActive(false); });
    }

    private void InitSuccessedModal(string title) {
        tutorialSuccessedModal.SetActive(true);
        successedTip.text = ScriptLocalization.Get(title);
        var petAvatarPath = "";
        var gc = Singleton<UserManager>.Instance.CurrentGc();
        if (gc.HasPartner) {
            petAvatarPath = PathPetAvatar + gc.Partner.PartnerType.GetEnumDataList();
        } else {
            // Next(n - 1) yields 0 to n - 2, so the last Partner.Type index is never picked; for
            // example, with 4 types only indices 0 to 2 can come out.
            var randomType = (Partner.Type)new System.Random().Next(Enum.GetValues(typeof(Partner.Type)).Length - 1);
            petAvatarPath = PathPetAvatar + randomType.GetEnumDataList();
        }
        petSprite.sprite = Singleton<ResourcesManager>.Instance.GetResources(petAvatarPath) as Sprite;
    }

    private async void PlayTutorialVideo() {
        Singleton<MapMenu>.Instance.HideBtnBack();
        Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes, "", ModalFactory.HasProgress.No);
        await Singleton<CourseVideoManager>.Instance.RefreshCourseVideoParameter();
        await UniRx.Async.UniTask.Delay(TimeSpan.FromSeconds(0.2f));
        tutorialListParent.SetActive(false);
        // The playback is awaited, so the success modal appears only after the video task
        // completes.
        await Singleton<CourseVideoManager>.Instance.PlayCourseVideo(CourseVideoManager.CourseVideo.IntroStory, true);
        InitSuccessedModal(VideoSuccessedTip);
    }

    private async void StartTutorial() {
        Singleton<MapMenu>.Instance.HideBtnBack();
        // Each call runs whichever back action is current at that moment, and the pause comes
        // before the second call.
        Singleton<MapMenu>.Instance.BackCommandCurrentInvoke();
        await UniRx.Async.UniTask.Delay(TimeSpan.FromSeconds(0.2f));
        Singleton<MapMenu>.Instance.BackCommandCurrentInvoke();
        Singleton<TutorialManager>.Instance.StartTutorial(HandleTutorialSuccess);
    }

    private void HandleTutorialSuccess() {
        if (ScenesController.CurrentSceneScreen != ScenesHexagonMap.ScreenMainMenu) {
            // tutorial change scene to Mainmenu
            Singleton<MapMenu>.Instance.BackCommandCurrentInvoke();
        }
        InitSuccessedModal(GeneralSuccessedTip);
    }

    private void OnBtnBackClick() {
        tutorialSuccessedModal.SetActive(false);
        tutorialListParent.SetActive(true);
        // The back action is registered again because the list is visible once more.
        Singleton<MapMenu>.Instance.OnBackReceiver(() => { tutorialListParent.SetActive(false); });
        Singleton<MapMenu>.Instance.ShowBtnBack();
    }

    private void OnBtnExitClick() {
        tutorialSuccessedModal.SetActive(false);
        _modalHelp.SetActive(true);
        Singleton<MapMenu>.Instance.ShowBtnBack();
    }
}
