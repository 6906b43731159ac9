/*
 * Holds the arena's question list and a cursor into it, and answers questions about the current
 * round. ArenaManager fills the list through RefreshQuestions when all members join, which also
 * resets the cursor to -1 until a caller sets CurrentQuestionIndex. The Current* getters read
 * through CurrentQuestion and return null, -1 or an empty string while the cursor is unset.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class ArenaQuestionManager : Singleton<ArenaQuestionManager>
{
    #region Static Fields

    private const int UnknownIndex = -1;

    #endregion

    #region Properties

    public List<ArenaQuestion> CurrentQuestions => _currentQuestions;
    public int CurrentQuestionsCount => _currentQuestions.Count;

    public ArenaQuestion CurrentQuestion
    {
        get
        {
            if (_currentQuestionIndex == UnknownIndex)
            {
                return null;
            }
            return _currentQuestions[_currentQuestionIndex];
        }
    }
    public int CurrentQuestionIndex
    {
        get { return _currentQuestionIndex; }
        set
        {
            // Out-of-range values don't throw; they set the cursor to UnknownIndex: with 5
            // questions, setting 5 or -2 gives -1.
            if (value < 0 || value >= _currentQuestions.Count)
            {
                _currentQuestionIndex = UnknownIndex;
            }
            else
            {
                _currentQuestionIndex = value;
            }
        }
    }
    /// <summary>
    /// One-based round number; 0 while the index is unknown.
    /// </summary>
    public int CurrentRoundOrder => CurrentQuestionIndex + 1;
    public int CurrentCorrectSelectionIndex
    {
        get
        {
            if (CurrentQuestion != null)
            {
                return CurrentQuestion.CorrectSelectionIndex;
            }

            return UnknownIndex;
        }
    }

    /// <summary>
    /// Only the final question uses ArenaManager's LastRoundMultiply, which is set when all members
    /// join; every other round uses 1.
    /// </summary>
    public float CurrentRoundScoreMultiply => IsLastRound ? Singleton<ArenaManager>.Instance.LastRoundMultiply : 1;

    /// <summary>
    /// With no questions loaded, the index is -1 and the count minus one is also -1, so this
    /// reports true.
    /// </summary>
    public bool IsLastRound => CurrentQuestionIndex == CurrentQuestionsCount - 1;

    public List<ArenaQuestionSelection> CurrentSelections
    {
        get
        {
            if (CurrentQuestion != null)
            {
                return CurrentQuestion.selections;
            }

            return null;
        }
    }
    public string CurrentCorrectAnswer
    {
        get {
            if (CurrentQuestion != null)
            {
                return CurrentQuestion.CorrectAnswer;
            }
            return "";
        }
    }
        
        
    #endregion

    #region Member Variables

    private readonly List<ArenaQuestion> _currentQuestions = new List<ArenaQuestion>();
    private int _currentQuestionIndex = UnknownIndex;

    #endregion
    
    #region Public Functions

    /// <summary>
    /// Clears the list before parsing, so repeated calls replace the questions instead of appending
    /// to them.
    /// </summary>
    public void RefreshQuestions(JSONNode questionsData)
    {
        ResetQuestions();
        foreach (JSONNode questionJson in questionsData.AsArray)
        {
            _currentQuestions.Add(ArenaQuestion.ParseQuestion(questionJson));
        }

    }

    public bool IsCurrentCorrect(string answer)
    {
        return CurrentQuestion != null && CurrentQuestion.IsCorrect(answer);
    }
    
    public int CurrentChosenSelectionIndex(string answer)
    {
        if (CurrentQuestion != null)
        {
            return CurrentQuestion.ChosenSelectionIndex(answer);
        }

        return UnknownIndex;
    }
    #endregion

    #region Private Functions

    private void ResetQuestions()
    {
        _currentQuestions.Clear();
        _currentQuestionIndex = UnknownIndex;
    }
    #endregion
}
