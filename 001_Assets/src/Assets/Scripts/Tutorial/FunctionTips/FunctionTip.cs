/*
 * Shows and hides one tutorial tip as its GameObject is enabled and disabled. Enabling highlights
 * named objects tagged TutorialHighlight through HighlightManager and can show the 3D mask. After
 * tipWaitTime seconds it wires the close button to FunctionTipManager.HideCurrentFunctionTip.
 * Disabling reverts the highlight, the mask and the button listener. The before-show and
 * after-hide callbacks are only stored here and are fired by whoever calls the Emit methods.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using System;

using UniRx.Async;

public class FunctionTip : MonoBehaviour
{
    private const string TutorialHighlightTag = "TutorialHighlight";
    private const float DefaultTipWaitTime = 0.5f;

    /// <summary>
    /// Objects named here go to HighlightGameObjects with the flag false, and those in the next
    /// array go with true.
    /// </summary>
    public string[] highlightGameObjectMoveNames;
    public string[] highlightGameObjectCloneNames;

    public bool isShowHighlight = true;
    public bool is3DHighlight;
    public bool isHideCloned;
    /// <summary>
    /// Seconds AddListeners waits before the close button gets its click handler, so taps during
    /// the wait do nothing.
    /// </summary>
    public float tipWaitTime = DefaultTipWaitTime;

    public Button btnCloseTip;

    private OnBeforeShow _onBeforeShowListener;
    private OnAfterHide _onAfterHideListener;
    public HighlightLayer.LayerType layerType = HighlightLayer.LayerType.Full;

    public delegate void OnBeforeShow();

    public delegate void OnAfterHide();

    #region MonoBehaviour

    private void OnEnable()
    {
        // Assert is empty, so enabling goes straight to ShowTip.
        Assert();
        ShowTip();
    }

    private void OnDisable()
    {
        HideTip();
    }

    #endregion

    public string Name
    {
        get
        {
            return gameObject.name;
        }
    }

    public void SetOnBeforeShowListener(OnBeforeShow onBeforeShowListener)
    {
        _onBeforeShowListener = onBeforeShowListener;
    }

    public void SetOnAfterHideListener(OnAfterHide onAfterHideListener)
    {
        _onAfterHideListener = onAfterHideListener;
    }

    public OnBeforeShow GetOnBeforeShowListener()
    {
        return _onBeforeShowListener;
    }

    public OnAfterHide GetOnAfterHideListener()
    {
        return _onAfterHideListener;
    }

    public void EmitOnBeforeShow()
    {
        // With no listener set, emitting does nothing; setting a new listener replaces the old
        // one.
        if (_onBeforeShowListener != null)
        {
            _onBeforeShowListener();
        }
    }

    public void EmitOnAfterHide()
    {
        if (_onAfterHideListener != null)
        {
            _onAfterHideListener();
        }
    }

    private void Assert()
    {
    }

    /// <summary>
    /// Because this is static, the delegates created when adding and when removing it are equal, so
    /// RemoveListener finds the one that was added.
    /// </summary>
    private static void OnBtnCloseTipClicked()
    {
        Singleton<FunctionTipManager>.Instance.HideCurrentFunctionTip();
    }

    private void ShowTip()
    {
        HighlightUi();
        AddListeners();
    }

    private void HighlightUi()
    {
        var highlightShowGameObjects = GetHighlightGameObjects(highlightGameObjectMoveNames);
        var highlightCloneGameObjects = GetHighlightGameObjects(highlightGameObjectCloneNames);

        // When neither list has anything to highlight, the full layer is shown only if
        // isShowHighlight is set. Otherwise each non-null list is passed on, even an empty one
        // when the other list has matches.
        if ((highlightShowGameObjects == null || highlightShowGameObjects.Count == 0) &&
            (highlightCloneGameObjects == null || highlightCloneGameObjects.Count == 0))
        {
            if (isShowHighlight)
            {
                Singleton<HighlightManager>.Instance.ShowHighlightLayer(layerType);
            }
        }
        else
        {
            if (highlightShowGameObjects != null)
            {
                Singleton<HighlightManager>.Instance.HighlightGameObjects(highlightShowGameObjects, false, isHideCloned, layerType);
            }

            if (highlightCloneGameObjects != null)
            {
                Singleton<HighlightManager>.Instance.HighlightGameObjects(highlightCloneGameObjects, true, isHideCloned, layerType);
            }
        }

        if (is3DHighlight)
        {
            Singleton<Canvas3DManager>.Instance.ShowMask();
        }
    }

    private async void AddListeners()
    {
        // async void means the caller does not wait, so ShowTip returns before the listener is
        // added.
        await UniTask.Delay(TimeSpan.FromSeconds(tipWaitTime));

        btnCloseTip.onClick.AddListener(OnBtnCloseTipClicked);
    }

    private static List<GameObject> GetHighlightGameObjects(string[] gameObjectNames)
    {
        // Returns null for an empty name array or when no active object carries the tag. If tagged
        // objects exist but none match, the list comes back empty, not null. Example: names {Btn}
        // with tagged objects Btn and Bar give a one-item list.
        if (gameObjectNames.Length == 0) return null;

        // 沒有Tag不會出Gameobject
        var gameObjects = GameObject.FindGameObjectsWithTag(TutorialHighlightTag);
	    
        return gameObjects.Length != 0
            ? gameObjects.Where(t => gameObjectNames.Contains(t.name)).ToList()
            : null;
    }

    private void HideTip()
    {
        UnhighlightUi();
        RemoveListeners();
    }

    private void UnhighlightUi()
    {
        // RevertGameObjects runs even when only the full layer was shown.
        Singleton<HighlightManager>.Instance.RevertGameObjects();
        if (is3DHighlight)
        {
            Singleton<Canvas3DManager>.Instance.HideMask();
        }
    }

    private void RemoveListeners()
    {
        btnCloseTip.onClick.RemoveListener(OnBtnCloseTipClicked);
    }
}
