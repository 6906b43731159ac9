/*
 * Fills one course tile in a list with the course name, a current-course highlight, a click
 * handler and, after an awaited download, the course icon. SetCourse calls onSettingSuccess only
 * after the icon request returns, so the owner can count finished tiles. The click handler is
 * attached only while the current screen is CourseLobby, and it opens that lobby's course modal.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 課程清單中的場景
/// </summary>
public class CourseItem : MonoBehaviour
{
    private const string LobbyObjectName = "LobbySceneObject";

    public Image courseImage;
    public Button btnCourse;
    public Text txtCourseName;

    public GameObject backgroundNormal;
    public GameObject backgroundCurrent;

    private Course _course;

    /// <summary>
    /// 設定課程圖片和資料
    /// </summary>
    /// <param name="course"></param>
    /// <param name="onSettingSuccess"></param>
    public async void SetCourse(Course course, Action onSettingSuccess)
    {
        if (txtCourseName != null) {
            txtCourseName.text = course.course_name;
        }
        _course = course;
        AddListener();

        // Compared by id, so a different Course instance for the same course still counts as
        // current; with no current course every tile shows the normal background.
        bool isCurrentCourse = Singleton<CourseManager>.Instance.CurrentCourse != null && 
                               Singleton<CourseManager>.Instance.CurrentCourse.id == _course.id;

        // 設定是否為目前課程
        if (backgroundNormal != null) {
            backgroundNormal.SetActive(!isCurrentCourse);
        }

        if (backgroundCurrent != null) {
            backgroundCurrent.SetActive(isCurrentCourse);
        }

        // 非同步方法 要先下載Image
        var sprite = await Singleton<CourseManager>.Instance.GetCourseIcon(course.id);

        if (sprite != null && courseImage != null) {
            courseImage.sprite = sprite;
        }

        // Runs even when no sprite came back, so the caller's count still advances; if the await
        // throws, this callback is not reached.
        onSettingSuccess.Invoke();
    }

    /// <summary>
    /// 設定這個item被點選時發生的操作
    /// </summary>
    private void AddListener()
    {
        // 僅在課程大廳監聽
        if (ScenesController.CurrentSceneScreen != "CourseLobby") {
            return;
        }

        GameObject lobbyObject = (GameObject)Singleton<ResourcesManager>.Instance.GetResources(LobbyObjectName);
        var courseModal = lobbyObject.GetComponent<CourseLobby>().courseModal;

        if (btnCourse == null || courseModal == null) {
            return;
        }

        // Clearing first keeps a reused tile from stacking handlers from earlier SetCourse calls.
        btnCourse.onClick.RemoveAllListeners();
        btnCourse.onClick.AddListener(() => {
            // Reads courseImage.sprite at click time, so the modal gets whatever icon has loaded
            // by then.
            courseModal.SetCourse(_course, courseImage.sprite);
            courseModal.ShowPanel();
        });
    }
}
