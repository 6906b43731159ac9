/*
 * Attack tutorial whose public methods are called from its steps. It moves to the map, focuses on
 * the player's territory and waits for a nearby attackable hexagon to be picked. It then hooks
 * listeners onto highlighted attack, answer and exit buttons, found by name among
 * HighlightManager's highlighted objects. If a button is missing, the method returns without
 * adding a listener.
 */
using System;
using System.Linq;
using Valderix;
using AnalyticsEvents = Valderix.AnalyticsEvents;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

public class TutorialAttack : Tutorial
{
    /// <summary>
    /// Unity names instantiated copies with a "(Clone)" suffix, so these names match spawned
    /// buttons.
    /// </summary>
    private const string BtnAttackName = "BtnAttack(Clone)";
    private const string BtnAnswerAName = "Btn_A(Clone)";
    private const string BtnExitName = "BtnExit(Clone)";
    
    public void GoToMap()
    {
        Singleton<MapMenu>.Instance.info.HideInfo();
        Singleton<ScenesController>.Instance.SwitchScreen("MainMenu", "HexagonMap", false);
    }

    public async void FocusOnSelfTerritory()
    {
        await Singleton<HexagonSelectManager>.Instance.FocusSelfTerritory(true, true, true);
    }

    public async void WaitForSelectLand()
    {
        // Candidates are the hexagons GetNearAttackableHexagon returns for the player's own gcid;
        // on selection the full highlight layer is shown and the step advances 0.25 s later.
        await Singleton<HexagonSelectManager>.Instance.WaitForSelectHexagonOn(
            Singleton<HexagonManager>.Instance.GetNearAttackableHexagon(Singleton<HexagonManager>.Instance.SelfGcid),
            async () =>
            {
                Singleton<HighlightManager>.Instance.ShowHighlightLayer(HighlightLayer.LayerType.Full);
                await UniTask.Delay(TimeSpan.FromSeconds(0.25));
                NextStep();
            });
    }


    public void CancelWaitForSelectLand()
    {
        Singleton<HexagonSelectManager>.Instance.CancelWaitForSelectHexagon();
    }

    public void WaitForClickAttackButton()
    {
        var btnAttackGo = Singleton<HighlightManager>.Instance
                          .GetHighlightedGameObjects()
                          .FirstOrDefault(go => go.name == BtnAttackName);
        if (btnAttackGo == null) { return; }

        // The click passes this tutorial to HexagonInfoPanel's tutorial click handler.
        btnAttackGo.GetComponent<Button>().onClick
                   .AddListener(() => Singleton<HexagonInfoPanel>.Instance.ClickBtnAttackTutorial(this));
    }

    public void ShowQuestion()
    {
        Singleton<QuestionView>.Instance.SetQuestionVisible(true);
    }

    public void WaitForClickAnswerButton()
    {
        var btnAnswerA = Singleton<HighlightManager>.Instance.GetHighlightedGameObjects().FirstOrDefault(go => go.name == BtnAnswerAName);
        if (btnAnswerA == null) { return; }
        
        btnAnswerA.GetComponent<Button>().onClick.AddListener(() =>
        {
            // The answer is always submitted as "A", whatever the question.
            Singleton<QuestionView>.Instance.SubmitTutorialAnswer(new[] { "A" });
        });
    }

    public async void WaitForExitButton()
    {
        var btnExitGo = Singleton<HighlightManager>.Instance
                        .GetHighlightedGameObjects()
                        .FirstOrDefault(go => go.name == BtnExitName);
        if (btnExitGo != null)
        {
            var btnExit = btnExitGo.GetComponent<Button>();
            // The exit button stays disabled through the 2 s wait and 0.5 s fade below, so it
            // cannot be clicked before the narrator and dialog are hidden.
            btnExit.interactable = false;
            btnExit.onClick.AddListener(async () =>
            {
                // After a 0.05 s pause it goes back a screen and advances the tutorial.
                await UniTask.Delay(TimeSpan.FromSeconds(0.05f));
                Singleton<ScenesController>.Instance.BackToPreviousScreen();
                NextStep();
            });
            
            // Captured before the waits, so the step that showed the button is the one faded even
            // if the index moves.
            var btnExitStep = _tutorialSteps[_currentStep];
            await UniTask.Delay(TimeSpan.FromSeconds(2));
            await UniTask.WhenAll(
                                  Singleton<EffectUtil>.Instance.Fade(btnExitStep.narrator, 0.5f, false),
                                  Singleton<EffectUtil>.Instance.Fade(btnExitStep.narrator, 0.5f, false)
                                 );
            btnExitStep.narrator.SetActive(false);
            btnExitStep.dialog.SetActive(false);
            
            btnExit.interactable = true;
        }
        
        // Because of the awaits above, this reset runs about 2.5 s after the call when the button
        // exists, and at once when it does not.
        Singleton<AttackManager>.Instance.ResetTryAttackResult();
    }

    public void BackToMap()
    {
        // Leaves only when the current screen is the question screen; elsewhere the call does
        // nothing.
        if (ScenesController.CurrentSceneScreen == ScenesHexagonMap.ScreenAnswerQuestion)
        {
            Singleton<ScenesController>.Instance.BackToPreviousScreen();
        }
    }
    #region Analytics

    public void LogTutorialAttackFinished()
    {
        Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.TutorialEvents.TutorialCompleteAttack());
        Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.TutorialEvents.TutorialCompleteAttackExp());
    }

    #endregion
    
}
