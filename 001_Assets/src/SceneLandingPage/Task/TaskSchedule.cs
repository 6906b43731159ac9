/*
 * Builds a task whose action, not this method, creates and starts a ScheduledTask refreshing the
 * remote server config every 900 seconds.
 */
using UniRx.Async;

public static class TaskSchedule
{
    
    public static PagamoTask RefreshRemoteServerConfig()
    {
        return new PagamoTask(UniTask.LazyAction(() =>
        {
            var checkServerConfigRefresher = new ScheduledTask(
                                                               () => Singleton<RemoteServerConfig>.Instance.RefreshServerConfig(),
                                                               ScheduledTask.FifteenMinutes
                                                              );
            checkServerConfigRefresher.StartTask();
        }));
    }
}
