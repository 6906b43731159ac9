/*
 * A slide-down panel that lists the course set handed in by SetCourses and builds one
 * CourseListItem prefab per course each time it slides in. The list is cleared before slide-in and
 * again after slide-out. Initialize does its work once: it sizes the list to the scroll rect and
 * registers OnCourseAdded, which passes each row its Course. When TogglePanel leaves the panel
 * hidden, the map back button is pointed back at this panel's TogglePanel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;

/// <summary>
/// 設定、顯示課程清單
/// </summary>
public class CourseList : SlideDownPanel
{
    private const string PrefabListPath = "Prefabs/CourseLobby/CourseListItem";

    public ListViewLayout listCourse;
    public ScrollRect panel;
    public Text txtCourseType;

    bool _isInitialized = false;
    private List<Course> _courses;

    protected async override UniTask BeforePanelSlidedIn()
    {
        listCourse.ClearList();
    }

    protected override void OnPanelSlidedIn()
    {
        RefreshCourse();
    }

    protected override void OnPanelSlidedOut()
    {
        base.OnPanelSlidedOut();
        listCourse.ClearList();
    }

    public override void TogglePanel()
    {
        base.TogglePanel();
        if (IsPanelHidden) {
            OnMapBackReceiver();
        }
    }

    private void Start()
    {
        Initialize();
    }

    /// <summary>
    /// 設定共有多少Course 可以計算要出現幾個按鈕 =PassCourses
    /// </summary>
    public void SetCourses(List<Course> courses)
    {
        // Only stores the list; rows are built from it on the next slide-in, so this must be
        // called before TogglePanel.
        _courses = courses;
    }

    /// <summary>
    /// 初始化 Slides
    /// </summary>
    public void Initialize()
    {
        // The guard lets both Start and an outside caller run this without registering the added
        // event twice.
        if (_isInitialized) {
            return;
        }

        listCourse.GetComponent<RectTransform>().sizeDelta = new Vector2(
            panel.GetComponent<RectTransform>().rect.width,
            panel.GetComponent<RectTransform>().rect.height);

        init();
        listCourse.InitProperties();
        listCourse.ClearList();
        listCourse.SetOnAddedEvent(OnCourseAdded);

        _isInitialized = true;
    }

    private void RefreshCourse()
    {
        // With no list set, the panel opens empty.
        if (_courses == null) {
            return;
        }

        foreach (Course course in _courses) {
            listCourse.AddToList(PrefabListPath, course);
        }
    }

    private static void OnCourseAdded(GameObject gameObject, object data, int order)
    {
        // A data object that is not a Course becomes null here, and the row receives null.
        var lessonData = data as Course;
        gameObject.GetComponent<CourseListItem>().SetCourse(lessonData);
    }

    public void SetTitleText(string text)
    {
        txtCourseType.text = text;
    }

    private void OnMapBackReceiver()
    {
        Singleton<MapMenu>.Instance.OnBackReceiver(TogglePanel);
    }
}
