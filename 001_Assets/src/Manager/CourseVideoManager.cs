/*
 * Plays the current course's intro video full-screen and asks DownloadTaskManager to fetch the
 * course videos. PlayCourseVideo builds a local .mp4 path from the video URL. If that file is
 * missing, it shows a loading modal and polls each frame until the file appears. It then rotates
 * to landscape, starts the player, waits two seconds and returns to portrait. The path and the
 * download flag are shared fields that PlayCourseVideo sets before the private steps read them.
 */
using System;
using System.IO;
using System.Linq;
using UniRx.Async;
using Models.Courses;
using UnityEngine;
using UnityEngine.SceneManagement;
using I2.Loc;

public class CourseVideoManager : Singleton<CourseVideoManager>
{
    private const float MinWaitTime = 2f;
    private const string LoadingText = "Global/VideoLoading";

    private string _videoPath;
    private bool _isDownloading;

    public enum CourseVideo
    {
        [EnumDataList("intro_story")]
        IntroStory,
    }
    
    public async UniTask RefreshCourseVideoParameter()
    {
        await CourseManager.Instance.RefreshCurrentCourseParameter();
        DownloadCourseVideo();
    }

    /// <summary>
    /// Being async void, it lets callers return before the download task is queued, and they cannot
    /// await it; needs CurrentCourse with parameters.
    /// </summary>
    public async void DownloadCourseVideo()
    {
        var videoPaths = CourseManager.Instance.CurrentCourse.parameter.Videos.VideoPaths.ToList();
        await DownloadTaskManager.Instance.AddDownloadTask(videoPaths, "mp4",
            DownloadTaskManager.DownloadTaskName.DownloadCourseVideoTask);
    }
    
    public async UniTask PlayCourseVideo(CourseVideo courseVideo, bool isAutoCloseModalLoading = false)
    {
        var course = CourseManager.Instance.CurrentCourse;

        if (!course.IsEnableCourseVideo)
        {
            return;
        }

        var courseVideoName = courseVideo.GetEnumDataList();
        
        if(!course.parameter.Videos.HasVideoWithName(courseVideoName))
            return;

        // Only the URL's file name is kept, so a URL ending in intro.webm is looked for as
        // Data/intro.mp4 under persistentDataPath.
        var videoName = Path.GetFileNameWithoutExtension(course.parameter.Videos.GetVideo(courseVideoName).Url);
        _videoPath = Application.persistentDataPath + "/Data/" + videoName + ".mp4";

        if (File.Exists(_videoPath))
        {
            await PreparePlayVideo(false);
        }
        else
        {
            _isDownloading = true;
            await PreparePlayVideo(true);
        }

        // The loading modal shown during playback stays up unless the caller asks for it to be
        // hidden here.
        if (isAutoCloseModalLoading)
        {
            ModalFactory.Instance.HideLoadingModal();
        }
    }
    
    private async UniTask PreparePlayVideo(bool isShowLoadingFirst)
    {
        if(isShowLoadingFirst)
            await ShowDownloadVideoLoading();
        
        await PlayVideoCoroutine();
        ResetCoroutine();
    }

    private async UniTask PlayVideoCoroutine()
    {
        Screen.orientation = ScreenOrientation.LandscapeRight;
        // Adds the file scheme to the shared path field itself, so PlayCourseVideo must rebuild
        // _videoPath before every play.
        _videoPath = "file://" + _videoPath;
        Handheld.PlayFullScreenMovie(_videoPath, Color.black, FullScreenMovieControlMode.CancelOnInput);
        ModalFactory.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes, "", 
            ModalFactory.HasProgress.No, 1);
        // Waiting movie applications for normal backgrounds
        await UniTask.Delay(TimeSpan.FromSeconds(MinWaitTime));
    }

    private static void ResetCoroutine()
    {
        Screen.orientation = ScreenOrientation.Portrait;
    }
    
    private async UniTask ShowDownloadVideoLoading()
    {
        ModalFactory.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes, ScriptLocalization.Get(LoadingText), 
            ModalFactory.HasProgress.No, 1);   
        // Polls once per frame, with no time limit, until the downloaded file exists.
        while (_isDownloading)
        {
            _isDownloading = !File.Exists(_videoPath);
            await UniTask.DelayFrame(1);
        }
    }

}
