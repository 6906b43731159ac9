/*
 * Queues groups of file downloads by task name and runs one group at a time into a Data folder
 * under Application.persistentDataPath. AddDownloadTask builds a group from only the files not yet
 * on disk and starts it unless another group is running. When a group ends, whether it succeeded
 * or not, it is removed and the next queued group starts, so the first caller's await spans every
 * group queued in the meantime.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;

public class DownloadTaskManager : Singleton<DownloadTaskManager>
{
    public enum DownloadTaskName
    {
        None,
        DownloadCourseVideoTask,
        DownloadCourseAudioTask,
    }
    
    private DownloadTaskName _currentTask;
    /// <summary>
    /// Holds pending and running groups by name. A name stays here until its group finishes, which
    /// is what rejects duplicate adds.
    /// </summary>
    private readonly Dictionary<DownloadTaskName, List<DownloadTask>> _downloadAction = new Dictionary<DownloadTaskName, List<DownloadTask>>();
    private string _fileLocalPath;
    private bool _isDownloading;

    private void Awake()
    {
        // Set here, so AddDownloadTask must not run before Awake.
        _fileLocalPath = Application.persistentDataPath + "/Data";
    }

    public float CurrentProgress
    {
        get
        {
            if (_currentTask == DownloadTaskName.None)
            {
                return 0f;
            }
            // Averages the per-file progress of the running group; for example, files at 1.0 and
            // 0.5 give 0.75.
            return _downloadAction[_currentTask].Select(task => task.CurrentProgress).Average();
        }
    }

    public async UniTask AddDownloadTask(List<string> downloadUrl, string fileNameExtension, DownloadTaskName taskName)
    {
        if (!Directory.Exists(_fileLocalPath))
        {
            Directory.CreateDirectory(_fileLocalPath);
        }

        if (_downloadAction.ContainsKey(taskName))
        {
            return;
        }

        List<DownloadTask> tasks = new List<DownloadTask>();
        foreach (var url in downloadUrl)
        {
            // The local name is the URL's file name with the given extension; for example,
            // .../clip.mp4 with "mp4" becomes Data/clip.mp4. A file already there is skipped.
            string fileName = Path.GetFileNameWithoutExtension(url); 
            string path = _fileLocalPath + "/" + fileName + "." + fileNameExtension;
            if (!File.Exists(path))
            {
                tasks.Add(new DownloadTask(url, path));    
            }
        }

        if (tasks.Count <= 0)
        {
            return;
        }
        
        _downloadAction.Add(taskName, tasks);
        // The running chain picks this group up through CheckNextDownloadTask, so this call
        // returns without waiting.
        if (_isDownloading)
        {
            return;
        }

        await DownloadTask(taskName);
    }

    private async UniTask CheckNextDownloadTask()
    {
        if (_downloadAction.Count <= 0)
        {
            return;
        }

        await DownloadTask(_downloadAction.ElementAt(0).Key);
    }
    
    private async UniTask DownloadTask(DownloadTaskName taskName)
    {
        _currentTask = taskName;
        _isDownloading = true;
        var tasks = _downloadAction[_currentTask];
        try
        {
            await UniTask.WhenAll(tasks.Select(task => task.Download()));
        }
        finally
        {
            // Runs even if a download throws, so a failed group is dropped and the queue moves on
            // before the exception reaches the awaiting caller.
            _isDownloading = false;
            _downloadAction.Remove(_currentTask);
            _currentTask = DownloadTaskName.None;
            await CheckNextDownloadTask();
        }
    }
}
