/*
 * Factory methods that each wrap one refresh or init call in a PagamoTask with a localized
 * description. The description comes from ScriptLocalization when the factory is called, not when
 * the task runs. Several tasks share the "PagamoTask/Schedule/ForceRefresh" text, and only
 * RefreshFriends passes a run condition.
 */
using UniRx.Async;
using Controllers.Contents;
using I2.Loc;

public static class TasksMap
{
    public static PagamoTask RefreshTerrain()
    {
        // Terrain.Refresh and MapUtils.RefreshMapSetting are passed as method groups; the others
        // wrap a singleton call in a lambda, so the singleton is resolved each time the lambda
        // runs.
        return new PagamoTask(executeTask: Terrain.Refresh,
                              taskDescription: ScriptLocalization.Get("PagamoTask/Map/RefreshTerrain"));
    }

    public static PagamoTask RefreshMapSetting()
    {
        return new PagamoTask(executeTask: MapUtils.RefreshMapSetting,
                              taskDescription: ScriptLocalization.Get("PagamoTask/Map/RefreshMapSetting"));
    }

    public static PagamoTask RefreshMonster()
    {
        return new PagamoTask(executeTask: () => Singleton<PropsManager>.Instance.RefreshMonsters(),
                              taskDescription: ScriptLocalization.Get("PagamoTask/Map/RefreshMonster") );
    }

    public static PagamoTask RefreshMessage()
    {
        // The description is passed positionally here, unlike the named taskDescription argument
        // elsewhere.
        return new PagamoTask(executeTask: () => Singleton<MessageCenter>.Instance.ForceRefreshAllMessages(),
                              ScriptLocalization.Get("PagamoTask/Schedule/ForceRefresh"));
    }

    public static PagamoTask RefreshContents()
    {
        // The controller is built once per call and captured, so a returned task always reuses the
        // same instance.
        var contentChooser = new ContentChooseController();
        return new PagamoTask(executeTask: () => contentChooser.NewContentChoose(),
                              taskDescription: ScriptLocalization.Get("PagamoTask/Schedule/Contents"));
    }

    public static PagamoTask RefreshShopItems()
    {
        return new PagamoTask(executeTask: () => Singleton<PropsManager>.Instance.RefreshShopItems(),
                              taskDescription: ScriptLocalization.Get("PagamoTask/Map/RefreshShopItem"));
    }

    public static PagamoTask RefreshMission()
    {
        return new PagamoTask(executeTask: () => Singleton<MissionCenter>.Instance.RefreshMissionList(),
                              taskDescription: ScriptLocalization.Get("PagamoTask/Map/RefreshMission"));
    }

    public static PagamoTask RefreshMap()
    {
        // This one calls ForceRefreshMap, whereas the map's ScheduledTask calls RefreshMap.
        return new PagamoTask(executeTask: () => Singleton<MapManager>.Instance.ForceRefreshMap(),
                              taskDescription: ScriptLocalization.Get("PagamoTask/Schedule/ForceRefresh"));
    }

    public static PagamoTask RefreshPartners()
    {
        // Shares the ForceRefresh description with RefreshMessage and RefreshMap.
        return new PagamoTask(executeTask: () => Singleton<PartnerManager>.Instance.CheckGetPartners(),
                              taskDescription: ScriptLocalization.Get("PagamoTask/Schedule/ForceRefresh"));
    }

    public static PagamoTask InitMap()
    {
        return new PagamoTask(executeTask: () => Singleton<MapManager>.Instance.InitMap(),
                              taskDescription: ScriptLocalization.Get("PagamoTask/Map/InitMap"));
    }

    public static PagamoTask RefreshCourseParameter()
    {
        return new PagamoTask(executeTask: () => Singleton<CourseManager>.Instance.RefreshCurrentCourseParameter(),
                              taskDescription: ScriptLocalization.Get("PagamoTask/Map/RefreshCourseParameter"));
    }
    
    public static PagamoTask RefreshDailyRewards()
    {
        return new PagamoTask(executeTask: () => Singleton<DailyRewardsManager>.Instance.RefreshDailyRewards(),
                              taskDescription: ScriptLocalization.Get("PagamoTask/Map/SyncDailyRewards"));
    }
    
    public static PagamoTask RefreshFriends()
    {
        // The condition is a lambda, so it reads IsEnableFriendSystem when evaluated rather than
        // at creation.
        return new PagamoTask(executeTask: () => Singleton<FriendsManager>.Instance.RefreshData(),
                              taskDescription: ScriptLocalization.Get("PagamoTask/Map/FriendsList"),
                              runTaskCondition: () => Singleton<FriendsManager>.Instance.IsEnableFriendSystem());
    }
}
