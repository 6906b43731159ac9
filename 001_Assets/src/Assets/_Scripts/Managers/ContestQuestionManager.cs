/*
 * Fetches the contest question list over HTTP, keeps it in one shared list, and answers lookups
 * about each question's choices. Every lookup re-parses the question's selections JSON and
 * compares each entry's order string, so an answer is identified by that order text.
 */
using System.Collections.Generic;
using BestHTTP;
using SimpleJSON;
using UniRx.Async;

// ReSharper disable once CheckNamespace
public class ContestQuestionManager : Singleton<ContestQuestionManager>
{
    /// <summary>
    /// Returned by the index lookups when nothing matches.
    /// </summary>
    private const int UnknownSelectionIndex = -1;
    private static string QuestionSourceUrl => ServerDef.RealtimeApiHost + "/UnityApp/Contests/Questions/sample_questions.json";

    private readonly List<QuestionChoice> _choiceQuestions = new List<QuestionChoice>();

    public async UniTask RefreshQuestions()
    {
        ServerResponse res = await RequestManager.Instance.DoGetQueryAsync(
            new ValderixRequest(QuestionSourceUrl, null, true, 20f, 4,
                HTTPMethods.Post));
        // Parsing waits for the awaited response, so the previous list is replaced only once the
        // response arrives.
        ParseContestQuestions(res);
    }

    public List<QuestionChoice> GetQuestionChoices()
    {
        // Returns the live list, which RefreshQuestions clears and refills in place.
        return _choiceQuestions;
    }

    public bool IsCorrect(QuestionChoice q, string answer)
    {
        JSONNode selections = JSONNode.Parse(q.selections);
        // With selections A wrong and B correct, IsCorrect(q, B) is true, CorrectAnswer gives B,
        // CorrectSelectionIndex gives 1, ChosenSelectionIndex(q, A) gives 0 and an unmatched
        // answer gives -1.
        for (var i = 0; i < selections.Count; i++)
        {
            if (selections[i]["is_correct"].AsBool && selections[i]["order"].Value == answer)
            {
                return true;
            }
        }

        return false;
    }

    public string CorrectAnswer(QuestionChoice q)
    {
        JSONNode selections = JSONNode.Parse(q.selections);
        for (var i = 0; i < selections.Count; i++)
        {
            // The first entry marked correct wins; with none, an empty string comes back.
            if (selections[i]["is_correct"].AsBool)
            {
                return selections[i]["order"].Value;
            }
        }

        return "";
    }

    public int CorrectSelectionIndex(QuestionChoice q)
    {
        JSONNode selections = JSONNode.Parse(q.selections);
        for (var i = 0; i < selections.Count; i++)
        {
            if (selections[i]["is_correct"].AsBool)
            {
                return i;
            }
        }

        return UnknownSelectionIndex;
    }

    public int ChosenSelectionIndex(QuestionChoice q, string answer)
    {
        JSONNode selections = JSONNode.Parse(q.selections);
        for (var i = 0; i < selections.Count; i++)
        {
            if (selections[i]["order"].Value == answer)
            {
                return i;
            }
        }

        return UnknownSelectionIndex;
    }

    private void ParseContestQuestions(ServerResponse res)
    {
        _choiceQuestions.Clear();
        // Each item must be a Dictionary<string, object>; the cast throws for anything else.
        res.GetListJsonData().ForEach(q => _choiceQuestions.Add(QuestionChoice.FromJson((Dictionary<string, object>)q)));
    }
}
