/*
 * A Button with a checked flag. Check and Uncheck do nothing when the state already matches, so
 * OnCheck and OnUncheck fire only on real changes. OnInitialize runs once, from Start or lazily
 * before the first change. It always runs before any check hook and sees the state from before
 * that change.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;

public class CheckButton : Button
{
    protected const bool Checked = true;
    protected const bool Unchecked = false;

    private bool _isInitialized;
    
    public CheckButton()
    {
        IsChecked = false;
    }

    public bool IsChecked { get; private set; }

    /// <summary>
    /// The default OnClickAnimation does nothing; subclasses override it.
    /// </summary>
    public async UniTask PlayOnClickAnimation()
    {
        await OnClickAnimation();
    }

    protected virtual void OnInitialize()
    {
        
    }

    protected virtual void OnCheck()
    {
        
    }

    protected virtual void OnUncheck()
    {
       
    }

    protected virtual async UniTask OnClickAnimation()
    {
    }

    public void Check()
    {
        if (IsChecked)
        {
            return;
        }

        if (_isInitialized == false)
        {
            Initialize();
        }
        
        SetCheckedState(true);
        OnCheck();
    }

    public void Uncheck()
    {
        if (!IsChecked)
        {
            return;
        }

        if (_isInitialized == false)
        {
            Initialize();
        }
        
        SetCheckedState(false);
        OnUncheck();
    }

    private void SetCheckedState(bool isChecked)
    {
        IsChecked = isChecked;
    }

    private void Initialize()
    {
        if (_isInitialized)
        {
            return;
        }
        
        OnInitialize();
        _isInitialized = true;
    }

    private void Start()
    {
        base.Start();
        Initialize();
    }
}
