/*
 * Displays a mission notification in a panel that stays hidden until it is asked to show one.
 * ShowNotification copies each ViewData value onto its own text, icon or button, then turns the
 * panel on. The course icon is loaded from a URL without being awaited, so the panel can appear
 * before the icon's sprite is set.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using TMPro;
using UniRx.Async;

public class MissionNotificationPanel : MonoBehaviour
{
    [SerializeField]
    private GameObject panel;

    [SerializeField]
    private TMP_Text textTitle;

    [SerializeField]
    private TMP_Text textContent;

    [SerializeField]
    private TMP_Text textCourse;

    [SerializeField]
    private Image imageCourseIcon;

    [SerializeField]
    private CommonButton buttonEnterCourse;

    [SerializeField]
    private CommonButton buttonEnterLater;


    // =============================
    // Unity methods
    // =============================
    #region Unity methods

    private void Awake()
    {
        // Starts hidden so nothing shows until ShowNotification is called.
        Hide();
    }

    #endregion

    
    // =============================
    // Public methods
    // =============================
    #region Public methods

    public void ShowNotification(ViewData viewData)
    {
        UpdateTitle(viewData.Title);
        UpdateContent(viewData.Content);
        UpdateCourse(viewData.CourseIconUrl, viewData.CourseName);
        UpdateEnterCourseButton(viewData.OnEnterCourse);
        UpdateEnterLaterButton(viewData.OnEnterLater);
        // Activation comes after every field is filled, but the icon load started just above may
        // still be pending at this point.
        panel.SetActive(true);
    }

    public void Hide()
    {
        panel.SetActive(false);
    }

    #endregion

    // =============================
    // Private methods
    // =============================
    #region Private methods

    private void UpdateTitle(string title)
    {
        textTitle.text = title;
    }

    private void UpdateContent(string content)
    {
        textContent.text = content;
    }

    /// <summary>
    /// The course name is set at once, while the sprite is assigned only after the download
    /// finishes; until then the image keeps whatever sprite it already had.
    /// </summary>
    private async void UpdateCourse(string courseUrl, string courseName)
    {
        textCourse.text = courseName;
        Sprite iconSprite = await ImageUtil.GetSpriteFromUrl(courseUrl);
        imageCourseIcon.sprite = iconSprite;
    }

    private void UpdateEnterCourseButton(UnityAction onEnterCourse)
    {
        // The callback comes from the ViewData of the current call, so each notification brings
        // its own handler.
        buttonEnterCourse.AddClick(onEnterCourse, isOverride: true);
    }

    private void UpdateEnterLaterButton(UnityAction onEnterLater)
    {
        buttonEnterLater.AddClick(onEnterLater, isOverride: true);
    }

    #endregion


    // =============================
    // Public classes
    // =============================
    #region Public classes

    public class ViewData
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public string CourseIconUrl { get; set; }
        public string CourseName { get; set; }
        public string LanguageCode { get; set; }
        public UnityAction OnEnterCourse { get; set; }
        public UnityAction OnEnterLater { get; set; }
    }

    #endregion
}
