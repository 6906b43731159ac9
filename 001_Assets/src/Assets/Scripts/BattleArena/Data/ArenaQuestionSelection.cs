/*
 * Parses the answer options of an arena question from a JSON array, keeping array order so
 * ArenaQuestion's index lookups line up with it.
 */
using System.Collections.Generic;
using SimpleJSON;

public class ArenaQuestionSelection
{
    public const int UnknownIndex = -1;

    public string order;
    public string content;
    public bool isCorrect;

    public static List<ArenaQuestionSelection> ParseSelections(JSONNode selectionsData)
    {
        var selections = new List<ArenaQuestionSelection>();
        foreach (var selectionData in selectionsData.AsArray) {
            selections.Add(ParseSelection(selectionData));
        }
        return selections;
    }

    private static ArenaQuestionSelection ParseSelection(JSONNode selectionData)
    {
        // The correctness flag comes from the snake_case key is_correct, unlike the camelCase keys
        // used elsewhere.
        return new ArenaQuestionSelection {
            order = selectionData["order"].Value,
            content = selectionData["content"].Value,
            isCorrect = selectionData["is_correct"].AsBool
        };
    }
}
