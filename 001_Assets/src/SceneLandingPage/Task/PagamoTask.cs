/*
 * Runs one step of a loading sequence and reports its progress from 0 to 100. Execute first checks
 * the optional run condition and marks a skipped task as complete. Otherwise it may jump to a
 * random partial progress, awaits the work, pauses briefly so the progress display can update,
 * shows the description and sets the maximum. Failures are logged and rethrown as
 * PagamoTaskException.
 */
using System;
using Valderix.Exceptions;
using UniRx.Async;
using UnityEngine;

public class PagamoTask
{
    public delegate UniTask ExecuteTask();
    public const float MinProgress = 0f; 
    public const float MaxProgress = 100f; 
    /// <summary>
    /// Sentinel for SetProgress meaning "pick a random value" rather than a real progress.
    /// </summary>
    public const float RndProgress = -1f;
    public const float ProgressWaitTime = 0.01f;
    private readonly ExecuteTask _executeTask;
    private readonly Func<bool> _runTaskCondition;
    private readonly bool _isRandomProgress = true;
    protected string _taskDescription = "";

    protected float _progress;

    public PagamoTask() {  }

    public PagamoTask(UniTask executeTask, string taskDescription = "", bool isRandomProgress = true, Func<bool> runTaskCondition = null)
    {
        _executeTask = () => executeTask;
        _runTaskCondition = runTaskCondition;
        _taskDescription = taskDescription;
        _isRandomProgress = isRandomProgress;
    }

    public PagamoTask(ExecuteTask executeTask, string taskDescription = "", bool isRandomProgress = true, Func<bool> runTaskCondition = null)
    {
        _executeTask = executeTask;
        _runTaskCondition = runTaskCondition;
        _taskDescription = taskDescription;
        _isRandomProgress = isRandomProgress;
    }

    public float GetProgress()
    {
        return _progress;
    }

    /// <summary>
    /// The sentinel picks a value between the current progress and 100, so progress never goes
    /// backwards; from 40 it lands somewhere in 40 to 100.
    /// </summary>
    public void SetProgress(float progress = RndProgress)
    {
        _progress = Math.Abs(progress - RndProgress) < 0.001f 
                        ? UnityEngine.Random.Range(_progress, MaxProgress) 
                        : progress;
    }
    
    public virtual void UpdateProgress() {  }
    
    public string GetTaskDescription()
    {
        return _taskDescription;
    }
    
    public void SetTaskDescription(string taskDescription)
    {
        _taskDescription = taskDescription;
    }

    public virtual async UniTask Execute(LoadingProgress loadingProgress)
    {
        // The condition is evaluated when the task runs, not when it is built.
        var checkTask = _runTaskCondition == null || _runTaskCondition();
        if (_executeTask == null || !checkTask)
        {
            SetProgress(MaxProgress);  // must be set to not effect batch progress
            return;
        }
        
        if (_isRandomProgress)
        {
            SetProgress(RndProgress);
        }
        
        try
        {
            await _executeTask();
            // The short delay happens only when a loading display is given.
            await WaitForProgressUpdate(skip: loadingProgress == null);
            if (loadingProgress != null)
            {
                loadingProgress.SetLoadingText(_taskDescription);
            }
            
            SetProgress(MaxProgress);
        }
        catch (Exception error)
        {
            // Progress is left where it was, and the wrapped exception keeps the original as its
            // inner exception.
            HandleTaskError(error); 
        }
    }

    private static async UniTask WaitForProgressUpdate(bool skip)
    {
        if (skip) { return; }
        await UniTask.Delay(TimeSpan.FromSeconds(ProgressWaitTime));
    }

    private void HandleTaskError(Exception err)
    {
        var taskDesc = string.IsNullOrEmpty(_taskDescription) ? "" : $" (Task Description: {_taskDescription})";
        Debug.LogError($"Error when executing task{taskDesc}, error message: {err.Message}");
        throw new PagamoTaskException(_taskDescription, err.Message, err);
    }
}
