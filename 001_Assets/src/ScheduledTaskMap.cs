/*
 * Factory methods for named ScheduledTasks that refresh contents, map, missions and messages; they
 * are returned unstarted, so callers must call StartTask.
 */
using Controllers.Contents;

public static class ScheduledTasksMap
{
    /// <summary>
    /// Each constant is passed as a task's Name, which appears in the exception message when that
    /// task is killed.
    /// </summary>
    public const string ScheduledTaskRefreshContents = "ScheduledTaskRefreshContents";
    public const string ScheduledTaskRefreshMap      = "ScheduledTaskRefreshMap";
    public const string ScheduledTaskRefreshMission  = "ScheduledTaskRefreshMission";
    public const string ScheduledTaskRefreshMessage  = "ScheduledTaskRefreshMessage";
    public static ScheduledTask RefreshContents()
    {
        // One controller is created per factory call and reused by every run of the returned task.
        var contentChooser = new ContentChooseController();
        return new ScheduledTask(
                                 () => contentChooser.NewContentChoose(), 
                                 15 * ScheduledTask.Minute,
                                 name: ScheduledTasksMap.ScheduledTaskRefreshContents);
    }

    public static ScheduledTask RefreshMap()
    {
        // The map refreshes every 60 s; missions and messages every 300 s.
        return new ScheduledTask(
                                 () => Singleton<MapManager>.Instance.RefreshMap(),
                                 ScheduledTask.Minute,
                                 name: ScheduledTasksMap.ScheduledTaskRefreshMap);
    }

    public static ScheduledTask RefreshMission()
    {
        return new ScheduledTask(() => Singleton<MissionCenter>.Instance.RefreshMissionList(),
                                 ScheduledTask.FiveMinutes,
                                 name: ScheduledTasksMap.ScheduledTaskRefreshMission);
    }

    public static ScheduledTask RefreshMessage()
    {
        return new ScheduledTask(() => Singleton<MessageCenter>.Instance.ForceRefreshAllMessages(),
                                 ScheduledTask.FiveMinutes,
                                 name: ScheduledTasksMap.ScheduledTaskRefreshMessage);
    }
}
