/*
 * Fetches the current course's audio files and passes them to AudioController as course background
 * clips. DownloadCourseAudio reads the URL list from the course parameters, hands it to
 * DownloadTaskManager as ogg downloads, and then loads each file from local storage as an OGG
 * Vorbis clip under its audio name. ResetAllCourseAudio puts the default clips back.
 */
using System.Collections.Generic;
using System.IO;
using UniRx.Async;
using static Models.Courses.Parameter.Audios;
using UnityEngine;
using UnityEngine.Networking;

public class AudioManager : Singleton<AudioManager> {
    string _fileLocalPath;

    Models.Courses.Parameter.CourseParameter _parameter;

    private void Awake() {
        // Local folder where the downloaded audio files are looked up by GetFilePath.
        _fileLocalPath = Application.persistentDataPath + "/Data";
    }

    public void ResetAllCourseAudio() {
        Singleton<AudioController>.Instance.SetCourseAudioClip(null, string.Empty, true);
    }

    public async UniTask DownloadCourseAudio() {
        _parameter = Singleton<CourseManager>.Instance.CurrentCourse.parameter;
        var downloadUrlList = new List<string>();
        foreach (var url in _parameter.Audios.AllAudios) {
            downloadUrlList.Add(url.Url);
        }

        // With no URLs the download step is skipped, but loading still runs and finds nothing to
        // load.
        if (downloadUrlList.Count <= 0) {
            await AfterDownloadSuccess();
            return;
        }

        await Singleton<DownloadTaskManager>.Instance.AddDownloadTask(downloadUrlList, "ogg",
            DownloadTaskManager.DownloadTaskName.DownloadCourseAudioTask);
        await AfterDownloadSuccess();
    }

    private async UniTask AfterDownloadSuccess() {
        await SetAudio();
    }

    async UniTask SetAudio() {
        var filePath = "file://";
        foreach (var info in _parameter.Audios.AllAudios) {
            var localFilePath = GetFilePath(info.Url);
            using (var uwr = UnityWebRequestMultimedia.GetAudioClip(filePath + localFilePath, AudioType.OGGVORBIS)) {
                await uwr.SendWebRequest();

                if (uwr.isNetworkError) {
                    Debug.LogError(uwr.error);
                }

                if (uwr.isDone) {
                    var content = DownloadHandlerAudioClip.GetContent(uwr);
                    Singleton<AudioController>.Instance.SetCourseAudioClip(content, info.Name);
                }
            }
        }
    }

    string GetFilePath(string url) {
        // Keeps only the name, so a URL ending in bgm.mp3 maps to the Data folder's bgm.ogg; two
        // URLs with the same file name map to one file.
        string fileName = Path.GetFileNameWithoutExtension(url);
        return _fileLocalPath + "/" + fileName + ".ogg";
    }
}
