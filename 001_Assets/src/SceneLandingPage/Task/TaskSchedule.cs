using UniRx.Async;

public static class TaskSchedule
{
    
    public static DaltetoTask RefreshRemoteServerConfig()
    {
        return new DaltetoTask(UniTask.LazyAction(() =>
        {
            var checkServerConfigRefresher = new ScheduledTask(
                                                               () => Singleton<RemoteServerConfig>.Instance.RefreshServerConfig(),
                                                               ScheduledTask.FifteenMinutes
                                                              );
            checkServerConfigRefresher.StartTask();
        }));
    }
}
