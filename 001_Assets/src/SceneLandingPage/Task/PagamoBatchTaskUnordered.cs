/*
 * Starts every child task at once and completes when all of them have finished.
 */
using System.Collections.Generic;
using UniRx.Async;

public class PagamoBatchTaskUnordered : PagamoBatchTask
{
    public PagamoBatchTaskUnordered(List<PagamoTask> unorderedTasks) : base(unorderedTasks) { }

    protected override async UniTask ExecuteTasks(LoadingProgress progress)
    {
        await UniTask.WhenAll(_tasks.Select(task => Execute(task, progress)));
    }
}
