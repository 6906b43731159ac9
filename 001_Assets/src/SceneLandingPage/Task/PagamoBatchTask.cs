/*
 * Combines child tasks into one task whose progress is the average of theirs, refreshed before and
 * after each child runs and set to the maximum when all are done. Subclasses decide the order in
 * which the children run.
 */
using System.Collections.Generic;
using System.Linq;
using UniRx.Async;

public abstract class PagamoBatchTask : PagamoTask
{
    protected readonly List<PagamoTask> _tasks;
    
    protected abstract UniTask ExecuteTasks(LoadingProgress progress);
    
    protected PagamoBatchTask(List<PagamoTask> tasks)
    {
        _tasks = tasks;
    }
    
    public override async UniTask Execute(LoadingProgress progress)
    {
        UpdateBatchProgress();
        await ExecuteTasks(progress);
        UpdateBatchProgress(true);
    }

    public override void UpdateProgress()
    {
        UpdateBatchProgress();
    }

    protected async UniTask Execute(PagamoTask task, LoadingProgress progress)
    {
        UpdateBatchProgress();
        await task.Execute(progress);
        UpdateBatchProgress();
    }

    protected virtual void UpdateBatchProgress(bool isFinished = false)
    {
        if (isFinished)
        {
            SetProgress(MaxProgress);
            return;
        }
        
        foreach (var task in _tasks)
        {
            task.UpdateProgress();
        }

        // Aggregate throws on an empty list, so a batch needs at least one task. For example,
        // children at 100 and 50 give 150 / 2 = 75.
        var totalProgress = _tasks.Select(t => t.GetProgress()).Aggregate((p1, p2) => p1 + p2);
        SetProgress(totalProgress / _tasks.Count);
    }
}
