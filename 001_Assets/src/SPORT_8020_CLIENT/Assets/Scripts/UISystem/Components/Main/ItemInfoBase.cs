/*
 * Detail panel for one Monster item: SetItem fills the name and image, and the animated show and
 * close methods scale the panel in and out through EffectUtil. Show hides the map menu's back
 * button and Hide restores it. A shared flag makes both animations ignore calls while either is
 * running. The feature and description texts are filled only after the opening animation finishes,
 * so SetItem must come before AnimationShowing.
 */
#region

using System;
using Commons;
using I2.Loc;
using ManagerData;
using Newtonsoft.Json;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class ItemInfoBase : MonoBehaviour
{
    public Text txtName;
    public ScrollableText txtFeature;
    public ScrollableText txtDescription;

    public PropImage propImage;

    public Vector3 openedScale = Vector3.one;
    public Vector3 expandScale = new Vector3(1.1f, 1.1f, 1.1f);
    public Vector3 closedScale = new Vector3(0.8f, 0f, 0f);

    protected Monster _item;

    /// <summary>
    /// True while an open or close animation runs; both animation methods return early while it is
    /// set.
    /// </summary>
    protected bool _isDescPenelShowing;

    public virtual void SetItem(Monster item)
    {
        _item = item;

        txtName.text = item.GetTranslatedName();
        propImage.SetPropImageData(Singleton<PropsManager>.Instance.GetPropImageData(item.id));
    }

    public virtual void Show()
    {
        gameObject.SetActive(true);
        Singleton<MapMenu>.Instance.HideBtnBack();
    }

    public virtual void Hide()
    {
        Show();
        gameObject.SetActive(false);
        Singleton<MapMenu>.Instance.ShowBtnBack();
    }

    public async void AnimationShowing()
    {
        if (_isDescPenelShowing)
        {
            return;
        }

        _isDescPenelShowing = true;
        // Starts collapsed so the first scale step grows from closedScale instead of jumping.
        gameObject.transform.localScale = closedScale;
        Show();
        await Singleton<EffectUtil>.Instance.ChangeScale(gameObject, closedScale, expandScale);
        // Overshoots to expandScale, then settles on openedScale to give a bounce.
        await Singleton<EffectUtil>.Instance.ChangeScale(gameObject, expandScale, openedScale);

        // Reads _item, so SetItem must have been called before opening.
        txtFeature.SetContentText(_item.GetTranslatedFeature());
        txtDescription.SetContentText(_item.GetTranslatedDescription());
        txtFeature.MoveToTop();
        txtDescription.MoveToTop();

        _isDescPenelShowing = false;
    }

    public async void AnimationClosing()
    {
        if (_isDescPenelShowing)
        {
            return;
        }

        _isDescPenelShowing = true;
        await Singleton<EffectUtil>.Instance.ChangeScale(gameObject, openedScale, closedScale);
        Hide();
        _isDescPenelShowing = false;
    }
}
