/*
 * Fills one row of the full course list with the course name, a button labeled switch or enroll
 * depending on whether the user is already enrolled, and an icon that arrives after an awaited
 * download. The button opens the lobby's course modal with this course and whatever sprite the row
 * holds at click time.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

/// <summary>
/// 課程清單中的選項
/// </summary>
public class CourseListItem : MonoBehaviour
{
    private const string LobbyObjectName = "LobbySceneObject";
    private const string SwitchString = "Course/SwitchCourse";
    private const string EnrollString = "Course/EnrollCourse";

    public Image imgCourseImage;
    public Text txtCourseName;
    public Button btnSwitch;
    public Text txtBtn;

    Course _course;

    public async void SetCourse(Course course)
    {
        _course = course; 
        // The lobby object is fetched through ResourcesManager, so a GameObject with a CourseLobby
        // component must be available under that name.
        GameObject lobbyObject = (GameObject)Singleton<ResourcesManager>.Instance.GetResources(LobbyObjectName);
        var courseModal = lobbyObject.GetComponent<CourseLobby>().courseModal;

        txtCourseName.text = _course.course_name;

        if (btnSwitch != null) {
            btnSwitch.onClick.AddListener(() => {
                courseModal.SetCourse(_course, imgCourseImage.sprite);
                courseModal.ShowPanel();
            });
        }

        txtBtn.text = ScriptLocalization.Get(CourseManager.IsEnrolled(_course.id) ? SwitchString : EnrollString);

        var sprite = await Singleton<CourseManager>.Instance.GetCourseIcon(course.id);
        if (sprite != null) {
            imgCourseImage.sprite = sprite;
        }
    }
}
