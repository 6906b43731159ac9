/*
 * A pop-up that shows one course's image, name and description, with a confirm button whose label
 * and action depend on the course: hidden for the current course, switch for one already enrolled,
 * enroll otherwise. SetCourse is meant to be called before ShowPanel. ShowPanel and HidePanel
 * animate bouncePanel and hide or show the map back button. Switching or enrolling calls
 * CourseManager and then shows a tip whose action reloads the map scene; on failure only the
 * loading modal is hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

/// <summary>
/// 點選課程後的彈跳視窗及加入課程等動作
/// </summary>
public class CourseModal : MonoBehaviour
{
    /// <summary>
    /// Duration used by both the show and hide scale animations.
    /// </summary>
    public const float ScaleTimeInSeconds = 0.2f;
    private const string SwitchString = "Course/SwitchCourse";
    private const string EnrollString = "Course/EnrollCourse";

    public Button btnConfirm;
    public Button btnCancel;
    public Image imgCourse;
    public Text txtCourseName;
    public ScrollableText courseDescription;
    public GameObject bouncePanel;

    Course _course;
    bool _isInitialized = false;

    private void Start()
    {
        Initialize();
    }

    /// <summary>
    /// 設定課程的資訊
    /// </summary>
    /// <param name="course"></param>
    /// <param name="courseSprite"></param>
    public void SetCourse(Course course, Sprite courseSprite)
    {
        // Made visible again first, since an earlier course may have hidden it.
        btnConfirm.gameObject.SetActive(true);

        // A null sprite keeps the image from the previous course.
        if (courseSprite != null) {
            imgCourse.sprite = courseSprite;
        }

        _course = course;

        courseDescription.SetContentText(_course.description);

        // 判斷是否為當前Course or 已註冊
        if (Singleton<CourseManager>.Instance.CurrentCourse != null && _course.id == Singleton<CourseManager>.Instance.CurrentCourse.id) {
            btnConfirm.gameObject.SetActive(false);
        }
        else if (CourseManager.IsEnrolled(_course.id)) {
            // Passing true lets GetComponentInChildren find the label even when it is inactive.
            btnConfirm.GetComponentInChildren<Text>(true).text = ScriptLocalization.Get(SwitchString);
            ChangeEnrollButtonListener(SwitchCourse);
        }
        else {
            btnConfirm.GetComponentInChildren<Text>(true).text = ScriptLocalization.Get(EnrollString);
            ChangeEnrollButtonListener(EnrollCourse);
        }

        txtCourseName.text = _course.course_name;
    }

    public void Initialize()
    {
        if (_isInitialized) {
            return;
        }

        courseDescription.Initialize();

        if (btnCancel != null) {
            btnCancel.onClick.AddListener(() => HidePanel());
        }

        _isInitialized = true;
    }

    /// <summary>
    /// 隱藏視窗需播放動畫
    /// </summary>
    public async void HidePanel()
    {
        // The object is deactivated only after the shrink animation completes, so the animation
        // stays visible.
        await Singleton<EffectUtil>.Instance.Scale(bouncePanel, ScaleTimeInSeconds, false);
        gameObject.SetActive(false);
        Singleton<MapMenu>.Instance.ShowBtnBack();
    }

    /// <summary>
    /// 顯示視窗需播放動畫
    /// </summary>
    public async void ShowPanel()
    {
        gameObject.SetActive(true);
        // The back button stays hidden while the modal is open and comes back in HidePanel.
        Singleton<MapMenu>.Instance.HideBtnBack();
        await Singleton<EffectUtil>.Instance.ScaleBounce(bouncePanel, ScaleTimeInSeconds);
        // The scroll reset waits until the bounce animation has finished.
        courseDescription.MoveToTop();
    }

    private void ChangeEnrollButtonListener(UnityEngine.Events.UnityAction action)
    {
        // Clearing first keeps only one of SwitchCourse or EnrollCourse attached when the modal is
        // reused for another course.
        btnConfirm.onClick.RemoveAllListeners();
        btnConfirm.onClick.AddListener(action);
    }

    /// <summary>
    /// 切換課程
    /// </summary>
    private async void SwitchCourse()
    {
        try
        {
            Singleton<ModalFactory>.Instance.ShowLoadingModal();
            await Singleton<CourseManager>.Instance.SwitchCourse(_course.id);
            Singleton<ModalFactory>.Instance.ShowTip(
                message: ScriptLocalization.Get("Course/CourseSwitched"), 
                action: () => Singleton<MapSceneManager>.Instance.ReloadScene(),
                messageAlignment: TextAlignmentOptions.TopLeft);

            // Set right after the tip is shown, so the reload triggered by the tip's action treats
            // the map as newly entered.
            MapSceneManager.IsFirstEnterCurrentMap = true;
        }
        catch
        {
            Singleton<ModalFactory>.Instance.HideLoadingModal();
        }
    }

    /// <summary>
    /// 加入課程
    /// </summary>
    private async void EnrollCourse()
    {
        try
        {
            Singleton<ModalFactory>.Instance.ShowLoadingModal();
            // Enrolls with the course's code rather than its id.
            await Singleton<CourseManager>.Instance.EnrollCourseByCode(_course.course_code);
            var tip = ScriptLocalization.Get("Map/UserInfo/Info/Class/ClassJoined");
            Singleton<ModalFactory>.Instance.ShowTip(
                message: tip, 
                action: () => Singleton<MapSceneManager>.Instance.ReloadScene(),
                messageAlignment: TextAlignmentOptions.TopLeft);
        }
        catch
        {
            Singleton<ModalFactory>.Instance.HideLoadingModal();
        }
    }
}
