/*
 * Holds the daily reward state fetched from the server and opens its modal. RefreshDailyRewards
 * loads the state into one DailyRewards instance. CollectDailyRewards claims the reward and then
 * refreshes, so the state matches the server, showing any error as a tip.
 */
using System;
using BestHTTP;
using UniRx.Async;
using UnityEngine;

public class DailyRewardsManager : Singleton<DailyRewardsManager>
{
    private const string DailyRewardsModalPath =
        "GUIs/UI/Scenes/MainMenu/SceneObject/CanvasDailyReward/ModalDailyRewards";

    private ModalDailyRewards _modalDailyRewards;
    private readonly DailyRewards _dailyRewards = new DailyRewards();

    public DailyRewards DailyRewards()
    {
        return _dailyRewards;
    }

    public async UniTask RefreshDailyRewards()
    {
        var resultCore = await RequestManager.Instance.DoQueryAsync(APIGameCharacter.DailyRewards(), HTTPMethods.Post);
        _dailyRewards.RestoreFromJson(resultCore.GetJsonData());
    }

    public async UniTask CollectDailyRewards()
    {
        try
        {
            await RequestManager.Instance.DoQueryAsync(APIGameCharacter.GetDailyRewards(), HTTPMethods.Post);
            await RefreshDailyRewards();
        }
        catch (Exception e)
        {
            ModalFactory.Instance.ShowTip(e.Message, null, null);
        }
    }

    public void ShowDailyRewards()
    {
        // Loads the modal prefab and takes its component on first use, then reuses it on later
        // calls.
        if (_modalDailyRewards == null)
            _modalDailyRewards =
                ((GameObject)ResourcesManager.Instance.GetResources(DailyRewardsModalPath)).GetComponent<
                    ModalDailyRewards>();

        _modalDailyRewards.RefreshDailyRewards();
    }
}
