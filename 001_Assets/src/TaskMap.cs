using UniRx.Async;
using Controllers.Contents;
using I2.Loc;

public static class TasksMap
{
    public static DaltetoTask RefreshTerrain()
    {
        return new DaltetoTask(executeTask: Terrain.Refresh,
                              taskDescription: ScriptLocalization.Get("DaltetoTask/Map/RefreshTerrain"));
    }

    public static DaltetoTask RefreshMapSetting()
    {
        return new DaltetoTask(executeTask: MapUtils.RefreshMapSetting,
                              taskDescription: ScriptLocalization.Get("DaltetoTask/Map/RefreshMapSetting"));
    }

    public static DaltetoTask RefreshMonster()
    {
        return new DaltetoTask(executeTask: () => Singleton<PropsManager>.Instance.RefreshMonsters(),
                              taskDescription: ScriptLocalization.Get("DaltetoTask/Map/RefreshMonster") );
    }

    public static DaltetoTask RefreshMessage()
    {
        return new DaltetoTask(executeTask: () => Singleton<MessageCenter>.Instance.ForceRefreshAllMessages(),
                              ScriptLocalization.Get("DaltetoTask/Schedule/ForceRefresh"));
    }

    public static DaltetoTask RefreshContents()
    {
        var contentChooser = new ContentChooseController();
        return new DaltetoTask(executeTask: () => contentChooser.NewContentChoose(),
                              taskDescription: ScriptLocalization.Get("DaltetoTask/Schedule/Contents"));
    }

    public static DaltetoTask RefreshShopItems()
    {
        return new DaltetoTask(executeTask: () => Singleton<PropsManager>.Instance.RefreshShopItems(),
                              taskDescription: ScriptLocalization.Get("DaltetoTask/Map/RefreshShopItem"));
    }

    public static DaltetoTask RefreshMission()
    {
        return new DaltetoTask(executeTask: () => Singleton<MissionCenter>.Instance.RefreshMissionList(),
                              taskDescription: ScriptLocalization.Get("DaltetoTask/Map/RefreshMission"));
    }

    public static DaltetoTask RefreshMap()
    {
        return new DaltetoTask(executeTask: () => Singleton<MapManager>.Instance.ForceRefreshMap(),
                              taskDescription: ScriptLocalization.Get("DaltetoTask/Schedule/ForceRefresh"));
    }

    public static DaltetoTask RefreshPartners()
    {
        return new DaltetoTask(executeTask: () => Singleton<PartnerManager>.Instance.CheckGetPartners(),
                              taskDescription: ScriptLocalization.Get("DaltetoTask/Schedule/ForceRefresh"));
    }

    public static DaltetoTask InitMap()
    {
        return new DaltetoTask(executeTask: () => Singleton<MapManager>.Instance.InitMap(),
                              taskDescription: ScriptLocalization.Get("DaltetoTask/Map/InitMap"));
    }

    public static DaltetoTask RefreshCourseParameter()
    {
        return new DaltetoTask(executeTask: () => Singleton<CourseManager>.Instance.RefreshCurrentCourseParameter(),
                              taskDescription: ScriptLocalization.Get("DaltetoTask/Map/RefreshCourseParameter"));
    }
    
    public static DaltetoTask RefreshDailyRewards()
    {
        return new DaltetoTask(executeTask: () => Singleton<DailyRewardsManager>.Instance.RefreshDailyRewards(),
                              taskDescription: ScriptLocalization.Get("DaltetoTask/Map/SyncDailyRewards"));
    }
    
    public static DaltetoTask RefreshFriends()
    {
        return new DaltetoTask(executeTask: () => Singleton<FriendsManager>.Instance.RefreshData(),
                              taskDescription: ScriptLocalization.Get("DaltetoTask/Map/FriendsList"),
                              runTaskCondition: () => Singleton<FriendsManager>.Instance.IsEnableFriendSystem());
    }
}
