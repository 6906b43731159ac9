/*
 * Runs the child tasks one after another in list order, awaiting each before starting the next.
 */
using System.Collections.Generic;
using UniRx.Async;

public class PagamoBatchTaskFIFO : PagamoBatchTask
{
    public PagamoBatchTaskFIFO(List<PagamoTask> orderedFifoTasks) : base(orderedFifoTasks) { }
    
    protected override async UniTask ExecuteTasks(LoadingProgress progress)
    {
        foreach (var task in _tasks)
        {
            await Execute(task, progress);
        }
    }
}
