/*
 * Shows the child TutorialStep objects one at a time and hands off to the TutorialManager
 * singleton after the last step. StartTutorial must run first, because it collects the steps the
 * other methods index into.
 */
using UniRx.Async;
using UnityEngine;

public class Tutorial : MonoBehaviour
{
    public int sortOrder;

    protected TutorialStep[] _tutorialSteps;
    protected int            _currentStep;

    public void StartTutorial()
    {
        PrepareTutorialSteps();
        GoToStep(0);
    }
    
    public void HideCurrentStep()
    {
        SetStepVisible(_tutorialSteps[_currentStep], false);
    }

    public void NextStep()
    {
        GoToStep(_currentStep + 1);
    }

    public void EndTutorial(bool isLoadNextTutorial = true)
    {
        if (_tutorialSteps.Length == 0) { return; }
        
        _tutorialSteps[_currentStep].gameObject.SetActive(false);
        Singleton<TutorialManager>.Instance.EndTutorial(isLoadNextTutorial);
    }

    public void SkipTutorial()
    {
        EndTutorial(false);
    }

    public void AbortTutorial()
    {
        if (_tutorialSteps == null) { return; }
        _tutorialSteps[_currentStep].AbortStep();
    }

    private void PrepareTutorialSteps()
    {
        _currentStep = 0;
        // Passing true also collects inactive children, in hierarchy order.
        _tutorialSteps = GetComponentsInChildren<TutorialStep>(true);
        foreach (var step in _tutorialSteps)
        {
            step.gameObject.SetActive(false);
        }
    }

    private void GoToStep(int stepIndex)
    {
        // Moving past the last step ends the tutorial and asks for the next one. With no steps,
        // EndTutorial returns early and the manager is never notified.
        if (stepIndex >= _tutorialSteps.Length)
        {
            EndTutorial();
            _currentStep = 0;
            return;
        }

        // On the first call both indexes are 0, so step 0 is hidden and then shown again.
        SetStepVisible(_tutorialSteps[_currentStep], false);
        _currentStep = stepIndex;
        SetStepVisible(_tutorialSteps[_currentStep], true);
    }

    private static void SetStepVisible(TutorialStep step, bool isShow)
    {
        step.gameObject.SetActive(isShow);
    }
}
