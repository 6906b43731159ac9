/*
 * Holds one arena quiz question with its selections and optional provider, and maps answer orders
 * to correctness and list positions.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

public class ArenaQuestion
{
    public int id;
    public string category;
    public string content;
    public string description;
    public ArenaPlayer provider;
    public List<ArenaQuestionSelection> selections;

    public string CorrectAnswer {
        get {
            // Returns the order of the first correct selection, or an empty string when none is
            // marked correct. Unlike CorrectSelectionIndex, this throws when selections is null.
            var selection = selections.FirstOrDefault(s => s.isCorrect);
            return selection != null ? selection.order : "";
        }
    }

    public int CorrectSelectionIndex {
        get {
            if (selections == null) return -1;

            // Example: with selections ordered A, B, C and B correct, CorrectAnswer is B and this
            // returns 1.
            for (var i = 0; i < selections.Count; i++) {
                if (selections[i].isCorrect) return i;
            }
            return -1;
        }
    }

    public static ArenaQuestion ParseQuestion(JSONNode questionData)
    {
        // provider is null when the provider entry is missing or is not a JSON object.
        return new ArenaQuestion {
            id = questionData["id"].AsInt,
            category = questionData["category"].Value,
            content = questionData["content"].Value,
            description = questionData["description"].Value,
            provider = (questionData["provider"].AsObject == null) ? null : ArenaPlayer.ParsePlayer(questionData["provider"]),
            selections = ArenaQuestionSelection.ParseSelections(questionData["selections"])
        };
    }

    public bool IsCorrect(string order)
    {
        var selection = selections.FirstOrDefault( s => s.order == order );
        return selection != null && selection.isCorrect;
    }

    public int ChosenSelectionIndex(string answer)
    {
        // -1, the same value as ArenaQuestionSelection.UnknownIndex, means no selection has that
        // order.
        for (var i = 0; i < selections.Count; i++) {
            if (selections[i].order == answer) return i;
        }

        return -1;
    }
}
