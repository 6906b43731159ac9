/*
 * Shows the daily reward strip. RefreshDailyRewards enables the title image for the current
 * language. The modal is hidden if today's reward was already received or the course has no
 * rewards. Otherwise it fills one slot per reward and hides the slots already collected. Pressing
 * collect fades the next slot and hides the modal, then either shows the reward's not-open message
 * as a tip or asks the manager to collect.
 */
using System;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardsItem : MonoBehaviour
{
    public PropImage imageMonster;
}

public class ModalDailyRewards : ModalBounce
{
    public DailyRewardsItem[] rewards;
    public GameObject titleImageParent;
    public CommonButton btnCollect;
    
    private const float CollectEffectDuration = 0.1f;

    void Start()
    {
        AssertCheck();

        btnCollect.AddClick(CollectReward);
        // Closing also deactivates the GameObject, and SetDailyRewards reactivates it when there
        // is a reward to show.
        SetOnModalClosed(() =>
        {
            gameObject.SetActive(false);
        });
    }

    public void RefreshDailyRewards()
    {
        Initialize();
        var rewardsData = Singleton<DailyRewardsManager>.Instance.DailyRewards();
        SetDailyRewards(rewardsData);
    }

    private void Initialize()
    {
        var currentLanguageCode = Singleton<LanguageLoader>.Instance.CurrentLanguageCode;
        foreach (var item in titleImageParent.GetAllChild())
        {
            // Only the child named "title_" followed by the current language code keeps its image
            // enabled.
            item.GetComponent<Image>().enabled = item.name == "title_" + currentLanguageCode;
        }
    }

    private async void CollectReward()
    {
        // The button is hidden first so one press cannot start a second collect; the wait equals
        // the fade so the slot is gone before the modal hides.
        btnCollect.gameObject.SetActive(false);
        CollectEffect();
        await UniTask.Delay(TimeSpan.FromSeconds(CollectEffectDuration));
        Hide();

        var monster = Singleton<DailyRewardsManager>.Instance.DailyRewards().GetCurrentRewardMonster;

        if(!string.IsNullOrEmpty(monster.GetNotOpenMessage))
        {
            Singleton<ModalFactory>.Instance.ShowTip(monster.GetNotOpenMessage);
        }
        else
        {
            await Singleton<DailyRewardsManager>.Instance.CollectDailyRewards();
        }
    }

    private void SetDailyRewards(DailyRewards rewardsData)
    {
        if (rewardsData.hasReceivedToday || rewardsData.courseRewards.Count == 0)
        {
            Hide();
            return;
        }

        ResetAll();
        for (int i = 0; i < rewardsData.courseRewards.Count; i++)
        {
            rewards[i].imageMonster.SetPropImageData(Singleton<PropsManager>.Instance.GetPropImageData(rewardsData.courseRewards[i].id));
        }
        
        // Collected rewards fill the strip from the start: receivedCount 2 hides slots 0 and 1.
        for (int i = 0; i < rewardsData.receivedCount; i++)
        {
            rewards[i].imageMonster.gameObject.SetActive(false);
        }
        
        gameObject.SetActive(true);
    }

    private void CollectEffect()
    {
        // The next reward to collect sits at index receivedCount, the first slot left visible.
        int index = Singleton<DailyRewardsManager>.Instance.DailyRewards().receivedCount;
        rewards[index].imageMonster.FadePropImage(0, CollectEffectDuration);
    }
    
    private void ResetAll()
    {
        // Every slot is made visible and faded back to full opacity, undoing earlier collect
        // fades.
        foreach (DailyRewardsItem item in rewards)
        {
            item.imageMonster.gameObject.SetActive(true);
            item.imageMonster.FadePropImage(1, CollectEffectDuration);
        }
        btnCollect.gameObject.SetActive(true);
    }

    private void AssertCheck()
    {
    }
}
