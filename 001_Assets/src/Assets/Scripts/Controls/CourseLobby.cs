/*
 * Runs the course lobby screen: a hot (public) course strip, a my-courses strip, more buttons that
 * open the full CourseList, a course-code search, and the CourseModal for details. Each enable
 * runs UpdateCourses, which rebuilds both strips from CourseManager and shows a loading modal that
 * is hidden once the expected number of tiles have reported through AfterSetCourseSuccess.
 * Initialize runs from Start, wires the buttons and list callbacks, and initializes the modal and
 * list. The back button leaves the lobby only once a current course exists.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

/// <summary>
/// 課程大廳中間的場景，上方為動畫顯示，中間為可用課程，下面為我的課程
/// </summary>
public class CourseLobby : MonoBehaviour
{
    private const string KeyHotCourse = "Course/HotCourse";
    private const string KeyMyCourse = "Course/MyCourse";
    /// <summary>
    /// A more button appears only when a list has more than this many courses.
    /// </summary>
    private const int CountMore = 4;
    /// <summary>
    /// Each strip shows at most this many courses, and the loading target uses the same cap.
    /// </summary>
    private const int DefaultListCount = 10;
    private const string PrefabPath = "Prefabs/CourseLobby/CourseItem";

    public ListViewLayout hotCourses;
    public ListViewLayout myCourses;
    public CourseList courseList;
    public CourseModal courseModal;
    public Button btnMoreHot;
    public Button btnMoreMine;
    public RectTransform hotContainer;
    public RectTransform mineContainer;
    public Text txtCurrentCourse;
    public InputField ifCourseCode;
    public Button btnSearch;
    public GameObject objCourseCode;

    /// <summary>
    /// Tiles that finished SetCourse in the current refresh; UpdateCourses resets it to zero and it
    /// is compared against _maxLoadingCourseCount.
    /// </summary>
    private int _successSettingCount;
    private int _maxLoadingCourseCount;

    private void Start()
    {
        Initialize();
        courseModal.HidePanel();
    }

    private void OnEnable()
    {
        UpdateCourses();
        OnMapBackReceiver();
    }

    /// <summary>
    /// 初始化
    /// </summary>
    private void Initialize()
    {
        // In that build the course-code entry is hidden.
        if (Singleton<BuildConfig>.Instance.IsChinaVersion()) {
            objCourseCode.SetActive(false);
        }

        var rect = hotContainer.rect;
        hotCourses.SetSize(new Vector2(rect.width, rect.height));

        var rect1 = mineContainer.rect;
        myCourses.SetSize(new Vector2(rect1.width, rect1.height));

        hotCourses.InitProperties();
        hotCourses.SetOnAddedEvent(OnCourseAdded);

        myCourses.InitProperties();
        myCourses.SetOnAddedEvent(OnCourseAdded);

        btnMoreHot.onClick.AddListener(() => {
            courseList.SetCourses(Singleton<CourseManager>.Instance.GetPublicCourses());
            courseList.SetTitleText(ScriptLocalization.Get(KeyHotCourse));
            courseList.TogglePanel();
        });

        btnMoreMine.onClick.AddListener(() => {
            courseList.SetCourses(Singleton<CourseManager>.Instance.GetMyCourses());
            courseList.SetTitleText(ScriptLocalization.Get(KeyMyCourse));
            courseList.TogglePanel();
        });

        // 直接用 課程代碼加入
        btnSearch.onClick.AddListener(async () => {
            try {
                Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.No);
                var course = await Singleton<CourseManager>.Instance.GetCourseInfo(ifCourseCode.text);
                var sprite = await Singleton<CourseManager>.Instance.GetCourseIcon(course.id);
                courseModal.SetCourse(course, sprite);
                courseModal.ShowPanel();
            }
            catch {
                Singleton<ModalFactory>.Instance.ShowTip(
                    ScriptLocalization.Get("Course/NoSuchCourse"), 
                    messageAlignment: TextAlignmentOptions.TopLeft);
            }
            finally {
                Singleton<ModalFactory>.Instance.HideLoadingModal();
                ifCourseCode.text = "";
            }
        });

        // Refreshes after SetOnAddedEvent is registered, since OnEnable's earlier refresh ran
        // before Start wired the list callbacks.
        UpdateCourses();
        courseModal.Initialize();
        courseList.Initialize();
    }

    private void OnMapBackReceiver()
    {
        // Replaces the back action with one that stays in the lobby and shows a tip until a
        // current course is set.
        Singleton<MapMenu>.Instance.OnBackReceiver(() => {
            if (Singleton<CourseManager>.Instance.CurrentCourse == null) {
                Singleton<ModalFactory>.Instance.ShowTip(
                    ScriptLocalization.Get("CourseLobby/JoinCourseFirst"),
                    messageAlignment: TextAlignmentOptions.TopLeft);
                return;
            }

            Singleton<ScenesController>.Instance.BackToPreviousScreen();
        });
    }

    /// <summary>
    /// 當 ListView 中課程被加入時的動作
    /// </summary>
    /// <param name="go"></param>
    /// <param name="data"></param>
    /// <param name="order"></param>
    private void OnCourseAdded(GameObject go, object data, int order)
    {
        var course = data as Course;
        // Every tile reports back through AfterSetCourseSuccess, which counts toward hiding the
        // loading modal.
        go.GetComponent<CourseItem>().SetCourse(course, AfterSetCourseSuccess);
    }

    /// <summary>
    /// 設定課程成功後，全部Item下載好後的動作
    /// </summary>
    private void AfterSetCourseSuccess()
    {
        _successSettingCount++;

        // Uses >= so callbacks past the target still only hide the modal; e.g. 12 public and 3 own
        // courses give a target of 10 + 3 = 13.
        if (_successSettingCount >= _maxLoadingCourseCount) {
            Singleton<ModalFactory>.Instance.HideLoadingModal();
        }
    }

    /// <summary>
    /// 設定需要等到全部的課程下載完畢的數量
    /// </summary>
    private void SetMaxLoadingCourse()
    {
        // Each count is capped at DefaultListCount to match the tiles UpdateCourses creates; e.g.
        // 25 public courses count as 10, and 4 own courses count as 4.
        int hotCount = Singleton<CourseManager>.Instance.GetPublicCourses().Count > DefaultListCount ? 
                       DefaultListCount : 
                       Singleton<CourseManager>.Instance.GetPublicCourses().Count;
        
        int mineCount = Singleton<CourseManager>.Instance.GetMyCourses().Count > DefaultListCount ? 
                        DefaultListCount : 
                        Singleton<CourseManager>.Instance.GetMyCourses().Count;

        _maxLoadingCourseCount = hotCount + mineCount;
    }

    /// <summary>
    /// 更新課程清單
    /// </summary>
    private void UpdateCourses()
    {
        _successSettingCount = 0;
        SetMaxLoadingCourse();
        // With no courses no tile would ever call back, so the modal is shown only when at least
        // one callback is expected.
        if (_maxLoadingCourseCount > 0) {
            Singleton<ModalFactory>.Instance.ShowLoadingModal();
        }
        
        hotCourses.ClearList();

        // 如果有超過四個，要顯示看更多按鈕
        bool showMoreHotBtn = Singleton<CourseManager>.Instance.GetPublicCourses().Count > CountMore;
        // e.g. 5 public courses show the button, 4 do not.
        btnMoreHot.gameObject.SetActive(showMoreHotBtn);

        bool showMoreMineBtn = Singleton<CourseManager>.Instance.GetMyCourses().Count > CountMore;
        btnMoreMine.gameObject.SetActive(showMoreMineBtn);

        // 將十筆資料傳入設定順序
        foreach (var course in Singleton<CourseManager>.Instance.GetPublicCourses(DefaultListCount)) {
            hotCourses.AddToList(PrefabPath, course);
        }

        myCourses.ClearList();
        foreach (var course in Singleton<CourseManager>.Instance.GetMyCourses(DefaultListCount)) {
            myCourses.AddToList(PrefabPath, course);
        }

        // Empty when no course is current.
        txtCurrentCourse.text = Singleton<CourseManager>.Instance.CurrentCourse == null ? 
                                "" : 
                                Singleton<CourseManager>.Instance.CurrentCourse.course_name;
    }
}
