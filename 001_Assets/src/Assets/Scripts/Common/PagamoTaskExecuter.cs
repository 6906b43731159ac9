/*
 * Runs batches of PagamoTasks concurrently using two queues. While idle, registered tasks go into
 * the current queue. While executing, they go into the waiting queue, and a call to ExecuteTasks
 * only sets a continue flag. When a batch finishes, the queues swap, the modal is hidden,
 * listeners are notified and the state returns to Waiting. If the flag was set, the swapped-in
 * queue then runs. While the loading modal is shown, Update pushes the average task progress to it
 * every frame. On failure both queues are cleared and the exception is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UniRx.Async;
using UnityEngine;

public class PagamoTaskExecuter : MonoBehaviour
{

    /// <summary>
    /// Readable names for the argument passed to TrackProgress.
    /// </summary>
    private const bool Start = true;
    private const bool Stop = false;

    private List<PagamoTask> _currentTaskQueue = new List<PagamoTask>();
    private List<PagamoTask> _waitingTaskQueue = new List<PagamoTask>();
    private PagamoTaskExecuter.ExecuterState _currentState;

    private bool _showLoadingProgressModal = true;
    /// <summary>
    /// Set when ExecuteTasks is called during a run, so the tasks queued meanwhile run as soon as
    /// the current batch completes.
    /// </summary>
    private bool _continueExecuteAfterComplete;

    /// <summary>
    /// Lets GetTotalProgress report 100 after a failure when _fullProgressOnException is set.
    /// </summary>
    private bool _exceptionHappened;
    public delegate void OnExecutionComplete();
    private event OnExecutionComplete OnExecutionCompleteHandler;

    private float _totalProgress;

    private string _loadingProgressDescription = "";

    private bool _trackingProgress;

    private bool _fullProgressOnException;

    private LoadingProgress _loadingProgress;

    private enum ExecuterState
    {
        Waiting, Executing
    }

    public bool ShowLoadingProgressModal
    {
        set => _showLoadingProgressModal = value;
    }

    public bool FullProgressOnException
    {
        set => _fullProgressOnException = value;
    }

    public string LoadingProgressDescription
    {
        set => _loadingProgressDescription = value;
    }

    public void AddOnExecutionCompleteListener(OnExecutionComplete listener)
    {
        OnExecutionCompleteHandler += listener;
    }

    public void RemoveOnExecutionCompleteListener(OnExecutionComplete listener)
    {
        OnExecutionCompleteHandler -= listener;
    }

    public void RegisterTask(PagamoTask task)
    {
        switch (_currentState)
        {
            case ExecuterState.Waiting:
                _currentTaskQueue.Add(task);
                break;
            case ExecuterState.Executing:
                _waitingTaskQueue.Add(task);
                break;
        }
    }

    public async UniTask ExecuteTasks()
    {
        switch (_currentState)
        {
            case ExecuterState.Waiting:
                // Reset at the start of every run so that flags from the previous run do not carry
                // over.
                _continueExecuteAfterComplete = false;
                _exceptionHappened = false;
                _currentState = ExecuterState.Executing;
                if (_showLoadingProgressModal)
                {
                    ShowLoadingProgress();
                }

                try
                {
                    await ExecuteCurrentTasks();
                }
                catch (Exception err)
                {
                    OnExecutionFailed(err);
                }

                break;
            case ExecuterState.Executing:
                _continueExecuteAfterComplete = true;
                break;
        }
    }

    private async UniTask ExecuteCurrentTasks()
    {
        if (_currentTaskQueue.Count == 0)
        {
            return;
        }

        // All tasks start at once and are awaited together, each receiving the same
        // LoadingProgress.
        await UniTask.WhenAll(_currentTaskQueue.Select(t => t.Execute(_loadingProgress)));

        await AfterExecutionComplete();
    }

    /// <summary>
    /// The current queue is cleared and then reused as the new waiting queue. For example, current
    /// [A,B] and waiting [C] become current [C] and waiting [].
    /// </summary>
    private void ClearAndSwapTaskQueue()
    {
        _currentTaskQueue.Clear();
        var temp = _currentTaskQueue;
        _currentTaskQueue = _waitingTaskQueue;
        _waitingTaskQueue = temp;
    }

    private void OnExecutionFailed(Exception err)
    {
        // Both queues are dropped and the state is returned to Waiting, so the next RegisterTask
        // and ExecuteTasks start fresh.
        _currentTaskQueue.Clear();
        _waitingTaskQueue.Clear();
        _exceptionHappened = true;
        _currentState = ExecuterState.Waiting;
        Debug.LogError(err.Message);
        // Rethrown to the awaiting caller of ExecuteTasks.
        throw err;
    }

    private void EmitOnExecutionComplete()
    {
        OnExecutionCompleteHandler?.Invoke();
    }

    private async UniTask AfterExecutionComplete()
    {
        ClearAndSwapTaskQueue();
        if (_showLoadingProgressModal)
        {
            HideLoadingProgress();
        }

        EmitOnExecutionComplete();

        // The state is reset before the recursive call so that ExecuteTasks takes its Waiting
        // branch and runs the swapped-in queue.
        _currentState = ExecuterState.Waiting;
        if (_continueExecuteAfterComplete)
        {
            await ExecuteTasks();
        }
    }

    private void ShowLoadingProgress()
    {
        _loadingProgress = Singleton<ModalFactory>.Instance.ShowLoadingProgressModal();
        InitLoadingProgress(0, 100, _loadingProgressDescription);
        TrackProgress(PagamoTaskExecuter.Start);
    }

    /// <summary>
    /// Not awaited by callers. It sets progress to 100 and stops tracking at once, then closes the
    /// modal after a 0.2 s delay.
    /// </summary>
    private async void HideLoadingProgress()
    {
        UpdateTotalProgress(100);
        TrackProgress(PagamoTaskExecuter.Stop);
        await UniTask.Delay(TimeSpan.FromSeconds(0.2f), false, PlayerLoopTiming.Update,
            new CancellationToken());
        Singleton<ModalFactory>.Instance.HideLoadingProgressModal(true);
    }

    private void TrackProgress(bool isStart)
    {
        _trackingProgress = isStart;
    }

    private void InitLoadingProgress(float initProgress, float maxProgress, string description)
    {
        _totalProgress = initProgress;
        if (_loadingProgress != null)
        {
            _loadingProgress.InitProgress(initProgress, maxProgress, description);
        }
    }

    private void UpdateTotalProgress(float progress)
    {
        _totalProgress = progress;
        if (_loadingProgress != null)
        {
            _loadingProgress.SetProgress(_totalProgress);
        }
    }

    private float GetTotalProgress()
    {
        // An empty queue counts as complete.
        if (_currentTaskQueue.Count == 0)
        {
            return 100f;
        }

        if (_exceptionHappened && _fullProgressOnException)
        {
            return 100f;
        }

        foreach (var t in _currentTaskQueue)
        {
            t.UpdateProgress();
        }

        // Takes the plain average of per-task progress. For example, tasks at 100, 50 and 0 give
        // 150 / 3 = 50. The count is never zero here because of the check above.
        return _currentTaskQueue.Select(t => t.GetProgress()).Aggregate((p1, p2) => p1 + p2) /
               _currentTaskQueue.Count;
    }

    /// <summary>
    /// Runs every frame, but does work only between ShowLoadingProgress and HideLoadingProgress.
    /// </summary>
    private void Update()
    {
        if (_trackingProgress)
        {
            UpdateTotalProgress(GetTotalProgress());
        }
    }
}
