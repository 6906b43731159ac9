/*
 * Runs optional caller-supplied validators when editing ends, and also on every text change if
 * requested, then shows the outcome in an error text and a hint image. The synchronous validator
 * runs first, and the asynchronous one is awaited only if the synchronous check passed. IsValid
 * requires both to pass, and a validator left unset counts as passed. Awake resets the state, and
 * the enable and disable handlers call the virtual listener hooks that subclasses extend.
 */
#region

using System;
using TMPro;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

#endregion

public class ValidateInputField : InputField
{
    /// <summary>
    /// Overrides compare messages against this to decide whether their error UI should show.
    /// </summary>
    public static readonly string ValidString = string.Empty;

    public delegate string Validate();

    public delegate UniTask<string> ValidateAsync();

    public Sprite spriteValidateCorrect;
    public Sprite spriteValidateWrong;
    public Image imgValidateHint;
    public Text txtValidateErrorMsg;

    private Validate _validateMethod;
    private ValidateAsync _validateAsyncMethod;
    private UnityAction _afterValidate;
    private bool _checkOnChange;

    /// <summary>
    /// Both start false from ResetValid, so IsValid stays false until a validation run finishes.
    /// </summary>
    private bool _isValidSync;
    private bool _isValidAsync;

    protected override void Awake()
    {
        base.Awake();
        ResetValid();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        AddListeners();
    }

    protected override void OnDisable()
    {
        RemoveListeners();
        base.OnDisable();
    }

    public bool IsValid => _isValidSync && _isValidAsync;

    /// <summary>
    /// Both setters write the shared on-change flag, so whichever is called last decides whether
    /// text changes trigger validation.
    /// </summary>
    public void SetValidateMethod(Validate validateMethod, bool isCheckOnChange = false)
    {
        _validateMethod = validateMethod;
        _checkOnChange = isCheckOnChange;
        AdjustOnChangeEvent();
    }

    public void SetValidateAsyncMethod(ValidateAsync validateAsyncMethod, bool isCheckOnChange = false)
    {
        _validateAsyncMethod = validateAsyncMethod;
        _checkOnChange = isCheckOnChange;
        AdjustOnChangeEvent();
    }

    public void SetAfterValidateMethod(UnityAction action)
    {
        _afterValidate = action;
    }

    public void ValidateInput()
    {
        ValidateInput(text);
    }

    protected virtual void AddListeners()
    {
        onEndEdit.AddListener(ValidateInput);
    }

    protected virtual void RemoveListeners()
    {
        onEndEdit.RemoveListener(ValidateInput);
    }

    private void AdjustOnChangeEvent()
    {
        if (_checkOnChange)
        {
            onValueChanged.AddListener(ValidateInput);
        }
        else
        {
            onValueChanged.RemoveListener(ValidateInput);
        }
    }

    /// <summary>
    /// Example: with only a sync validator that returns an error, _isValidAsync starts true because
    /// there is no async validator. _isValidSync ends false, the async step is skipped, and the
    /// hint shows the wrong sprite.
    /// </summary>
    private async void ValidateInput(string inputStr)
    {
        // An unset validator starts as passed; a set one starts as failed until its run reports
        // otherwise.
        _isValidSync = _validateMethod == null;
        _isValidAsync = _validateAsyncMethod == null;
        
        ValidateInputSync();

        if (_isValidSync)
        {
            await ValidateInputAsync();
            // The hint waits for the async result, so it can update some time after editing ends.
            UpdateImgHint();
        }
        else
        {
            UpdateImgHint();
        }
    }

    private void ValidateInputSync()
    {
        if (_validateMethod == null)
        {
            return;
        }

        ResetValidateErrorMsg();

        var result = _validateMethod();
        if (result == string.Empty)
        {
            _isValidSync = true;
            SetValidateMsg(string.Empty);
        }
        else
        {
            _isValidSync = false;
            SetValidateMsg(result);
        }

        // Fires after each validator that runs, so with both validators set and the sync one
        // passing it fires twice.
        _afterValidate?.Invoke();
    }

    private async UniTask ValidateInputAsync()
    {
        if (_validateAsyncMethod == null)
        {
            return;
        }

        ResetValidateErrorMsg();

        var result = await _validateAsyncMethod();
        // Unlike the sync check, a null result here also counts as a pass.
        if (string.IsNullOrEmpty(result))
        {
            _isValidAsync = true;
            SetValidateMsg(string.Empty);
        }
        else
        {
            _isValidAsync = false;
            SetValidateMsg(result);
        }

        _afterValidate?.Invoke();
    }

    protected virtual void ResetValid()
    {
        _isValidSync = false;
        _isValidAsync = false;
        // Hides the hint image until a validation has run.
        UpdateImgHint(true);
        SetValidateMsg(string.Empty);
    }

    private void UpdateImgHint(bool isNull = false)
    {
        if (imgValidateHint == null)
        {
            return;
        }
        // isNull only hides the image; the sprite below is still chosen from IsValid.
        imgValidateHint.gameObject.SetActive(!isNull);
        if (IsValid && spriteValidateCorrect != null)
        {
            imgValidateHint.sprite = spriteValidateCorrect;
        }

        if (!IsValid && spriteValidateWrong != null)
        {
            imgValidateHint.sprite = spriteValidateWrong;
        }
    }

    protected virtual void SetValidateMsg(string msg)
    {
        if (txtValidateErrorMsg != null)
        {
            txtValidateErrorMsg.text = msg;
        }
    }

    protected virtual void ResetValidateErrorMsg()
    {
        if (txtValidateErrorMsg != null)
        {
            txtValidateErrorMsg.text = "";
        }
    }
}
