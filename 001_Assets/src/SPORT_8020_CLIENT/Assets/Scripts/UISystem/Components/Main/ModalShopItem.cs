/*
 * A shop panel built on ItemInfoBase that tracks a purchase amount and its total price, and
 * reports results through single success and failure callbacks. Amount changes pass through
 * CheckAmount, which subclasses can override; the base version rejects negatives. AfterItemUpdated
 * awaits the backpack update, hides the loading modal, notifies success and optionally shows a
 * localized message. It then closes the panel, refreshes the money text and resets the amount to
 * 0.
 */
#region

using System;
using Valderix.Exceptions;
using I2.Loc;
using ManagerData;
using TMPro;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class ModalShopItem : ItemInfoBase
{
    public delegate void OnProcessSuccess(Monster monster);
    public delegate void OnProcessFailed(Monster monster);

    protected OnProcessSuccess onProcessSuccess;
    protected OnProcessFailed onProcessFailed;

    public Text txtAmount;
    public Text txtTotal;
    public Text txtMoney;

    protected int _itemAmount = 1;

    protected int _totalPrice;

    public void SetOnProcessSuccess(OnProcessSuccess callback)
    {
        onProcessSuccess = callback;
    }

    public void SetOnProcessFailed(OnProcessFailed callback)
    {
        onProcessFailed = callback;
    }

    public virtual void SetAmount(int number)
    {
        // Example: SubtractAmount at 0 asks for -1; CheckAmount clamps the local copy to 0 but
        // returns false, so nothing changes.
        if (!CheckAmount(ref number))
        {
            return;
        } 
        
        SetValues(number);
    }

    public int GetAmount()
    {
        return _itemAmount;
    }

    public void AddAmount()
    {
        SetAmount(_itemAmount + 1);
    }

    public void SubtractAmount()
    {
        SetAmount(_itemAmount - 1);
    }

    public virtual bool CheckAmount(ref int number)
    {
        if (number < 0)
        {
            number = 0;
            return false;
        }

        return true;
    }

    public virtual void SetValues(int number)
    {
        _itemAmount = number;
        // Example: 3 of an item priced 50 gives a total of 150, shown as "$150".
        _totalPrice = number * _item.money;

        txtAmount.text = number.ToString();
        txtTotal.text = $"${_totalPrice}";
    }

    public virtual async UniTask AfterItemUpdated(string msgTranslationKey, int count, int totalPrice)
    {
        await Singleton<UserManager>.Instance.UpdateBackpackItem(_item.id, count, totalPrice);
        Singleton<ModalFactory>.Instance.HideLoadingModal();
        onProcessSuccess?.Invoke(_item);

        if (msgTranslationKey != null)
        {
            Singleton<ModalFactory>.Instance.ShowMessage(ScriptLocalization.Get(msgTranslationKey), TextAlignmentOptions.Center);
        }

        // Not awaited, so the money and amount update while the panel is still closing.
        AnimationClosing();
        UpdateMoney();
        SetAmount(0);
    }

    protected void ProcessFailed(Exception err, string errorMsgTranslationKey)
    {
        Debug.LogError("Process shop or bag action error : " + err.Message);
        onProcessFailed?.Invoke(_item);
        Singleton<ModalFactory>.Instance.HideLoadingModal();
        
        if(err is ResponseHasErrorException) 
        { 
            Singleton<ModalFactory>.Instance.ShowMessage(err.Message, TextAlignmentOptions.Center);
        }
        // Always throws with the localized error text after any response error message has been
        // shown, so callers must catch it.
        throw new Exception(ScriptLocalization.Get(errorMsgTranslationKey));
    }
    
    public void UpdateMoney()
    {
        txtMoney.text = Singleton<UserManager>.Instance.CurrentGc().money.ToString();
    }
}
