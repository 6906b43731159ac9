/*
 * Keeps ScheduledTasks in a dictionary keyed by name and starts, stops or kills them one at a time
 * or all together. A task with an empty name gets a unique random five-character name, which is
 * written back to the task. A task whose name is already taken is ignored. StartAllAsPagamoTask
 * wraps starting every task as a PagamoTask for the task executer.
 */
using System.Collections.Generic;
using UniRx.Async;
using I2.Loc;

public class ScheduledTaskManager
{

    private readonly Dictionary<string, ScheduledTask> _scheduledTasks = new Dictionary<string, ScheduledTask>();

    public void RegisterScheduledTask(ScheduledTask scheduledTask)
    {

        var key = scheduledTask.Name;
        if (key == "")
        {
            // Draws again until the name is free, so generated names never collide with registered
            // ones.
            var randStr = CommonUtil.GetRandomStringByGuid(5);
            while (_scheduledTasks.ContainsKey(randStr))
            {
                randStr = CommonUtil.GetRandomStringByGuid(5);
            }

            scheduledTask.Name = randStr;
            key = randStr;
        }
        else if (_scheduledTasks.ContainsKey(key))
        {
            // A duplicate name is dropped without notice, and the first registered task stays.
            return;
        }

        _scheduledTasks.Add(key, scheduledTask);
    }

    public ScheduledTask GetScheduledTask(string name)
    {
        _scheduledTasks.TryGetValue(name, out var scheduledTask);
        return scheduledTask;
    }


    public void StartScheduledTask(string name)
    {
        var taskToStop = GetScheduledTask(name);
        taskToStop?.StartTask();
    }

    public void StopScheduledTask(string name)
    {
        var taskToStop = GetScheduledTask(name);
        taskToStop?.StopTask();
    }

    public void KillScheduledTask(string name)
    {
        var task = GetScheduledTask(name);
        if (task == null)
        {
            return;
        }

        task.KillTask();
        // Removed after being killed, so the name can be registered again.
        _scheduledTasks.Remove(task.Name);
    }



    public void StartAllScheduledTasks()
    {
        foreach (var task in _scheduledTasks.Values)
        {
            task.StartTask();
        }
    }

    public void StopAllScheduledTasks()
    {
        foreach (var task in _scheduledTasks.Values)
        {
            task.StopTask();
        }
    }

    public void KillAllScheduledTasks()
    {
        foreach (var task in _scheduledTasks.Values)
        {
            task.KillTask();
        }

        // Cleared after the loop, because removing entries while enumerating Values would throw.
        _scheduledTasks.Clear();
    }

    public PagamoTask StartAllAsPagamoTask()
    {
        // The task carries a localized label for display while it runs.
        return new PagamoTask(
            UniTask.LazyAction(StartAllScheduledTasks),
            ScriptLocalization.Get("PagamoTask/Schedule/StartRefresh"));
    }
}
