/*
 * Plays a fixed list of tutorial prefabs one after another under tutorialsContainer. StartTutorial
 * loads the prefabs by name, orders them by sortOrder, instantiates the first one and logs the
 * begin analytics. EndTutorial destroys the current tutorial and starts the next one. After the
 * last tutorial, or when asked not to continue, it resets the index, clears the first-login flag
 * and fires the end callbacks once. A failed network check aborts a running tutorial without
 * moving on.
 */
using System.Collections.Generic;
using System.Linq;
using Valderix;
using AnalyticsEvents = Valderix.AnalyticsEvents;
using UnityEngine;

public class TutorialManager : Singleton<TutorialManager>
{
    private const string TutorialPrefabsPath = "Prefabs/TutorialTips";

    public delegate void OnTutorialEnd();

    /// <summary>
    /// Callbacks build up across StartTutorial calls and are cleared after firing.
    /// </summary>
    private event OnTutorialEnd OnTutorialEndListener;

    public GameObject tutorialsContainer;

    private Tutorial[] _allTutorialPrefabs;

    /// <summary>
    /// Index into _allTutorialPrefabs in sorted order, not in name-list order.
    /// </summary>
    private int _currentTutorialIndex;

    private Tutorial _currentTutorial;

    /// <summary>
    /// Each name is resolved under TutorialPrefabsPath, for example
    /// "Prefabs/TutorialTips/TutorialAttack".
    /// </summary>
    private List<string> tutorialPrefabName = new List<string> {"TutorialAttack", "TutorialMainMenu" };

    public void StartTutorial(OnTutorialEnd onEndCallback = null)
    {
        if (onEndCallback != null)
        {
            OnTutorialEndListener += onEndCallback;
        }

        PrepareTutorials();

        if (IsTutorialEmpty())
        {
            return;
        }


        StartTutorial(_allTutorialPrefabs[_currentTutorialIndex]);

        Singleton<AnalyticsManager>.Instance.Log(
            AnalyticsEvents.TutorialEvents.TutorialBegin());
        Singleton<AnalyticsManager>.Instance.Log(
            AnalyticsEvents.TutorialEvents.TutorialBeginExp());
    }

    public void EndTutorial(bool isLoadNextTutorial = true)
    {
        if (_currentTutorial == null)
        {
            return;
        }

        Destroy(_currentTutorial.gameObject);
        // Advances _currentTutorialIndex as a side effect. If no next tutorial is started,
        // ResetCurrentTutorial sets it back to 0.
        var nextTutorial = GetNextTutorial();
        if (isLoadNextTutorial && nextTutorial != null)
        {
            StartTutorial(nextTutorial);
        }
        else
        {
            ResetCurrentTutorial();
            SetTutorialWatched();
            EmitOnEndCallback();
        }
        
    }

    public bool IsDoingTutorial()
    {
        return _currentTutorial != null;
    }

    #region Unity callbacks

    private void Awake()
    {
        AddListeners();
    }


    #endregion

    #region Event

    private void AddListeners()
    {
        Singleton<NetworkUtil>.Instance.AddOnNetworkCheckFailedListener(OnNetworkCheckFailed);
    }

    private void OnNetworkCheckFailed()
    {
        if (IsDoingTutorial())
        {
            AbortTutorial();
        }
    }

    #endregion

    #region Tutorial

    private void AbortTutorial()
    {
        if (!IsDoingTutorial())
        {
            return;
        }

        // EndTutorial(false) then destroys the tutorial and finishes the run without starting the
        // next one.
        _currentTutorial.AbortTutorial();
        EndTutorial(false);
    }

    private void ResetCurrentTutorial()
    {
        _currentTutorialIndex = 0;
        _currentTutorial = null;
    }

    private void PrepareTutorials()
    {
        var tempTutorialPrefabs = new List<Tutorial>();
        for (var i = 0; i < tutorialPrefabName.Count; i++)
        {
            var resPath = $"{TutorialPrefabsPath}/{tutorialPrefabName[i]}";
            var go = Singleton<ResourcesManager>.Instance.GetResources(resPath) as GameObject;
            // Every named resource must exist and carry a Tutorial component. Otherwise this line,
            // or the sort below, throws.
            tempTutorialPrefabs.Add(go.GetComponent<Tutorial>());
        }

        // OrderBy is stable, so tutorials with equal sortOrder keep their name-list order.
        _allTutorialPrefabs = tempTutorialPrefabs.OrderBy(t => t.sortOrder).ToArray();
    }

    private bool IsTutorialEmpty()
    {
        return _allTutorialPrefabs == null || _allTutorialPrefabs.Length == 0;
    }

    private void StartTutorial(Tutorial tutorialPrefab)
    {
        _currentTutorial = Instantiate(tutorialPrefab, tutorialsContainer.transform, false);
        // Scale is reset after parenting with worldPositionStays false.
        _currentTutorial.transform.localScale = Vector3.one;
        _currentTutorial.gameObject.SetActive(true);
        _currentTutorial.StartTutorial();
    }

    private Tutorial GetNextTutorial()
    {
        if (IsTutorialEmpty())
        {
            return null;
        }

        Tutorial nextTutorial = null;
        // With two prefabs, index 0 gives the second prefab and moves to index 1. At index 1, the
        // check 2 < 2 fails and the result is null.
        if (_currentTutorialIndex + 1 < _allTutorialPrefabs.Length)
        {
            nextTutorial = _allTutorialPrefabs[++_currentTutorialIndex];
        }

        return nextTutorial;
    }

    private static void SetTutorialWatched()
    {
        if (PreferenceManager.IsFirstLogin)
        {
            PreferenceManager.IsFirstLogin = false;
        }
    }

    private void EmitOnEndCallback()
    {
        OnTutorialEndListener?.Invoke();
        // Clearing the event makes each callback fire only once.
        OnTutorialEndListener = null;
    }

    #endregion
}
