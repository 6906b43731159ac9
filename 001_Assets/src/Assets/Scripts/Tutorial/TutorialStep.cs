/*
 * Drives one tutorial step on a GameObject. Enabling it runs beforeStepActions, sets up the
 * narrator, dialog, buttons and glove from the inspector flags, highlights tagged objects, wires
 * button listeners and then runs stepActions. Disabling it reverts the highlights and removes the
 * listeners, so each enable starts clean. Next and Go run afterStepActions before handing control
 * to the Tutorial, which advances or ends; Skip goes straight to the Tutorial.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TutorialStep : MonoBehaviour
{
    /// <summary>
    /// Only objects carrying this tag can be found through the highlight name lists.
    /// </summary>
    private const string TutorialHighlightTag = "TutorialHighlight";
    public HighlightLayer.LayerType layerType = HighlightLayer.LayerType.Full;
    public string[] highlightGameObjectMoveNames;
    public string[] highlightGameObjectCloneNames;
    public bool isShowHighlight = true;
    public bool is3DHighlight = false;
    public bool isHideCloned = true;
    public bool isShowNarrator = true;
    public bool isShowDialog = true;
    public bool isShowSkipButton;
    public bool isShowNextButton = true;
    public bool isShowGoButton;
    public bool isShowWhiteGlove;
    public bool isWhiteGloveLeft;

    public UnityEvent beforeStepActions;
    public UnityEvent stepActions;
    public UnityEvent afterStepActions;
    public UnityEvent onAbortActions;

    public Tutorial tutorial;
    public GameObject narrator;
    public GameObject dialog;
    public Button btnSkip;
    public Button btnNext;
    public Button btnGo;
    public WhiteGlove whiteGlove;

    private void OnEnable()
    {
        Assert();
        RunActions(beforeStepActions);
        ShowStep();
    }

    private void OnDisable()
    {
        HideStep();
    }

    /// <summary>
    /// Runs only the abort actions; it does not undo highlights or listeners itself, which happens
    /// in OnDisable.
    /// </summary>
    public void AbortStep()
    {
        RunActions(onAbortActions);
    }

    private void Assert()
    {
    }

    private static void RunActions(UnityEvent actions)
    {
        if (actions == null) return;
        actions.Invoke();
    }

    #region OnClickButton

    private void OnSkipClicked()
    {
        tutorial.SkipTutorial();
    }

    private void OnNextClicked()
    {
        NextStep();
    }

    /// <summary>
    /// Waits 0.2 seconds, then ends the tutorial with true instead of moving to the next step.
    /// </summary>
    private async void OnGoClicked()
    {
        await UniTask.Delay(TimeSpan.FromSeconds(0.2f));
        NextStep(true);
    }

    #endregion

    private void ShowStep()
    {
        AdjustStepUi();
        HighlightUi();
        AddListeners();

        // Runs after the UI, highlights and listeners are in place, so step actions see the
        // configured screen.
        RunActions(stepActions);
    }

    private void AdjustStepUi()
    {
        SetupNarrator();
        if (dialog != null) dialog.SetActive(isShowDialog);
        if (btnSkip != null) btnSkip.gameObject.SetActive(isShowSkipButton);
        if (btnNext != null) btnNext.gameObject.SetActive(isShowNextButton);
        if (btnGo != null) btnGo.gameObject.SetActive(isShowGoButton);
        // The glove is configured only if present, and its side is set even when it is hidden.
        if (whiteGlove == null) return;
        whiteGlove.gameObject.SetActive(isShowWhiteGlove);
        whiteGlove.SetGlove(isWhiteGloveLeft);
    }

    private void SetupNarrator()
    {
        if (narrator == null) return;

        var image = narrator.GetComponent<Image>();
        // Uses the current game character's large image as the narrator sprite each time the step
        // is shown.
        var character = Singleton<UserManager>.Instance.CurrentGc().Character();
        image.sprite = character.GetImageLargeSprite();
        narrator.SetActive(isShowNarrator);
    }

    private void HighlightUi()
    {
        var highlightGameObjectMove = GetHighlightGameObjects(highlightGameObjectMoveNames);
        var highlightGameObjectClone = GetHighlightGameObjects(highlightGameObjectCloneNames);

        // When neither list yields objects, only the plain layer is shown, and only when
        // isShowHighlight is set. When objects are found, they are highlighted regardless of that
        // flag: moved ones with false and cloned ones with true as the second argument.
        if ((highlightGameObjectMove == null || highlightGameObjectMove.Count == 0) &&
            (highlightGameObjectClone == null || highlightGameObjectClone.Count == 0))
        {
            if (isShowHighlight)
            {
                Singleton<HighlightManager>.Instance.ShowHighlightLayer(layerType);
            }
        }
        else
        {
            if (highlightGameObjectMove != null)
            {
                Singleton<HighlightManager>.Instance.HighlightGameObjects(highlightGameObjectMove,
                    false, isHideCloned, layerType);
            }

            if (highlightGameObjectClone != null)
            {
                Singleton<HighlightManager>.Instance.HighlightGameObjects(highlightGameObjectClone,
                    true, isHideCloned, layerType);
            }
        }

        if (is3DHighlight) Singleton<Canvas3DManager>.Instance.ShowMask();
    }

    private void AddListeners()
    {
        if (btnSkip != null)
            btnSkip.onClick.AddListener(OnSkipClicked);
        if (btnNext != null)
            btnNext.onClick.AddListener(OnNextClicked);
        if (btnGo != null)
            btnGo.onClick.AddListener(OnGoClicked);
    }

    /// <summary>
    /// Returns null for an empty name list or when nothing carries the tag. Otherwise it returns a
    /// list, possibly empty, of tagged objects whose names appear in the list.
    /// </summary>
    private static List<GameObject> GetHighlightGameObjects(string[] gameObjectNames)
    {
        if (gameObjectNames.Length == 0) return null;

        var gameObjects = GameObject.FindGameObjectsWithTag(TutorialHighlightTag);
        return gameObjects.Length == 0 ? null :
            gameObjects.Where(t => gameObjectNames.Contains(t.name)).ToList();
    }

    private void HideStep()
    {
        UnhighlightUi();
        RemoveListeners();
    }

    /// <summary>
    /// afterStepActions always run before the Tutorial advances or ends.
    /// </summary>
    private void NextStep(bool isEnd = false)
    {
        RunActions(afterStepActions);
        if (isEnd) tutorial.EndTutorial(true);
        else tutorial.NextStep();
    }

    private void UnhighlightUi()
    {
        Singleton<HighlightManager>.Instance.RevertGameObjects();
        if (is3DHighlight) Singleton<Canvas3DManager>.Instance.HideMask();
    }

    /// <summary>
    /// Removes the same method groups that AddListeners added, so re-enabling the step does not
    /// stack duplicate handlers.
    /// </summary>
    private void RemoveListeners()
    {
        if (btnSkip != null)
            btnSkip.onClick.RemoveListener(OnSkipClicked);
        if (btnNext != null)
            btnNext.onClick.RemoveListener(OnNextClicked);
        if (btnGo != null)
            btnGo.onClick.RemoveListener(OnGoClicked);
    }
}
