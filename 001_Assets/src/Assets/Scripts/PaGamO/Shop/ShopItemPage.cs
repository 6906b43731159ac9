/*
 * Animates one shop page of nine item frames laid out on three shelves, filling the frames from a
 * monster list and scaling frames and shelves between zero and full size. Each shelf's three
 * frames and its shelf object scale together as one sub-sequence. The three sub-sequences are
 * joined so they run at once, staggered only by per-shelf delays. ShowAllItems and HideAllItems
 * set the scales instantly, so a page can be reset to hidden before ShowAnimation grows it back.
 */
using System;
using System.Collections.Generic;
using Valderix;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using UniRx.Async;

public class ShopItemPage : MonoBehaviour
{
    [FormerlySerializedAs("SequenceTime")]
    public float sequenceTime = 0.1f;
    public float showHideDurationSecond = 0.2f;

    public List<ShopItemFrame> items;
    public List<GameObject> shelves;

    /// <summary>
    /// Fills frames by position. A list longer than items throws, and frames past the list's end
    /// keep whatever they showed before.
    /// </summary>
    public void SetItems(List<Monster> mons)
    {
        for (int i = 0; i < mons.Count; i++)
        {
            items[i].SetItem(mons[i]);
        }
    }

    public async UniTask HideAnimation()
    {
        await DOTween.Sequence()
            .Join(ShowHideShelfItemsSequence(0, false))
            .Join(ShowHideShelfItemsSequence(1, false))
            .Join(ShowHideShelfItemsSequence(2, false));

        // Waits two more steps after the sequence completes, e.g. 0.2 s with the default
        // sequenceTime of 0.1.
        await UniTask.Delay(TimeSpan.FromSeconds(sequenceTime * 2));
    }

    public async UniTask ShowAnimation()
    {
        await DOTween.Sequence()
            .Join(ShowHideShelfItemsSequence(0, true))
            .Join(ShowHideShelfItemsSequence(1, true))
            .Join(ShowHideShelfItemsSequence(2, true));
    }

    private Sequence ShowHideShelfItemsSequence(int shelfIndex, bool isShow)
    {
        int itemIndex = shelfIndex * 3;
        // Show starts with shelf 0 and hide starts with shelf 2. With sequenceTime 0.1, show
        // delays shelves 0, 1, 2 by 0, 0.1, 0.2 s, and hide delays them by 0.2, 0.1, 0 s.
        float delayTime = isShow ? sequenceTime * shelfIndex : sequenceTime * (2 - shelfIndex);

        var seq = DOTween.Sequence();
        // Shelf s uses frames 3s to 3s+2, so items must hold at least nine entries and shelves at
        // least three. A destroyed or unset entry is skipped.
        if (items[itemIndex] != null)
        {
            seq.Join(ShowHideItemAnimation(items[itemIndex].transform, isShow));
        }
        if (items[itemIndex + 1] != null)
        {
            seq.Join(ShowHideItemAnimation(items[itemIndex + 1].transform, isShow));
        }
        if (items[itemIndex + 2] != null)
        {
            seq.Join(ShowHideItemAnimation(items[itemIndex + 2].transform, isShow));
        }
        if (shelves[shelfIndex] != null)
        {
            seq.Join(ShowHideItemAnimation(shelves[shelfIndex].transform, isShow));
        }

        return seq.SetDelay(delayTime);
    }

    public void ShowAllItems()
    {
        foreach(var item in items)
        {
            item.transform.localScale = Vector3.one;
        }
        foreach(var shelf in shelves)
        {
            shelf.transform.localScale = Vector3.one;
        }
    }

    public void HideAllItems()
    {
        foreach (var item in items)
        {
            item.transform.localScale = Vector3.zero;
        }
        foreach(var shelf in shelves)
        {
            shelf.transform.localScale = Vector3.zero;
        }
    }

    private Tween ShowHideItemAnimation(Transform t, bool isShow)
    {
        var targetScale = isShow ? Vector3.one : Vector3.zero;
        var style = isShow ? Ease.OutFlash : Ease.InExpo;
        return t.DOScale(targetScale, showHideDurationSecond).SetEase(style);
    }
}
