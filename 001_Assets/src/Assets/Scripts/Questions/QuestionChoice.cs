/*
 * Models a choice question whose selections are stored as a JSON array string. It can build one
 * from an explanation payload, from a plain record or as the fixed tutorial item. GetSelections
 * parses that string and, for dynamic questions, shuffles and relabels the choices. It keeps the
 * label-to-original-position map in the QuestionManager cache so later calls show the same order.
 * Correctness checks and multiple-choice detection read the raw selections string directly, so
 * they always use the original positions.
 */
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using System;
using SimpleJSON;
using UnityEngine;
using MiniJSON;

public class QuestionChoice
{
    public int id { get; set; }
    public string title { get; set; }
    public string content { get; set; }
    public string selections { get; set; }
    public string answers { get; set; }
    public string explanation { get; set; }
    public string MediaExplanation { get; set; }
    public bool HasMediaExplanation => !string.IsNullOrEmpty(MediaExplanation);
    public string hint { get; set; }
    public bool is_dynamic { get; set; }
    /// <summary>
    /// IsMultipleChoice counts this exact substring, so it only matches JSON written without a
    /// space after the colon.
    /// </summary>
    private const string StringIsAnswer = "\"is_answer\":true";

    public const int TutorialQChoiceId = -2;

    public static QuestionChoice NewFromExplanation(Dictionary<string, object> jsonData) {
        return new QuestionChoice() {
            id = System.Convert.ToInt32(jsonData["id"]),
            answers = jsonData["answers"].ToString(),
            content = jsonData["content"].ToString(),
            selections = jsonData["selections"].ToString(),
            explanation = jsonData["explanation"].ToString(),
            MediaExplanation = jsonData["media_explanation"]?.ToString(),
        };
    }

    public static QuestionChoice FromJson(Dictionary<string, object> jsonData) {
        return new QuestionChoice() {
            id = System.Convert.ToInt32(jsonData["id"]),
            content = jsonData["content"].ToString(),
            selections = jsonData["selections"].ToString(),
            is_dynamic = System.Convert.ToBoolean(jsonData["is_dynamic"].ToString().ToLower()),
        };
    }

    public static QuestionChoice GetTutorialQChoice() {
        return new QuestionChoice {
            id = TutorialQChoiceId,
            content = "<p>1 + 1 = ?</p>",
            selections = "[{\"is_answer\":true,\"content\":\"2\",\"position\":\"A\"}," +
                "{\"is_answer\":false,\"content\":\"1\",\"position\":\"B\"}," +
                "{\"is_answer\":false,\"content\":\"0\",\"position\":\"C\"}]",
            is_dynamic = false
        };
    }

    /// <summary>
    /// The cached order maps a displayed label to the original position. For example, {A:C, B:A,
    /// C:B} means original choice C is shown as A. The first call on a dynamic question creates
    /// that map, and every later call reuses it.
    /// </summary>
    public IEnumerable<QuestionSelection> GetSelections()
    {
        var selectionArr = ParseSelections();

        var cachedOrder = Singleton<QuestionManager>.Instance.GetCachedOrder(id);

        if (is_dynamic)
        {
            if (cachedOrder == null)
            {
                var order = new Dictionary<string, string>();
                selectionArr = CommonUtil.ShuffleList(selectionArr);
                int number;
                // The first shuffled selection decides the labelling scheme. A numeric position
                // gives labels 1, 2, 3, and anything else gives A, B, C. For example, original
                // A,B,C shuffled to C,A,B are relabelled A,B,C and cached as {A:C, B:A, C:B}.
                var isNumeric = Int32.TryParse(selectionArr[0].position, out number);
                var charCode = isNumeric ? 1 : 65;

                foreach (var selection in selectionArr)
                {
                    var str = isNumeric ? charCode.ToString() : ((char)charCode).ToString();
                    order.Add(str, selection.position);
                    selection.position = str;
                    charCode++;
                }
                Singleton<QuestionManager>.Instance.SetCachedOrder(id, order);
            } else
            {
                foreach (var selection in selectionArr)
                {
                    // Reverse lookup from original position to displayed label. If a position is
                    // not in the map, FirstOrDefault returns a default pair and the label becomes
                    // null.
                    var holder = cachedOrder.FirstOrDefault(c => c.Value == selection.position);
                    selection.position = holder.Key;
                }
            }
        } else
        {
            // With no cache, a non-dynamic question keeps its stored labels, sorted by position.
            if (cachedOrder == null) return selectionArr.OrderBy(s => s.position).ToList();
            foreach (var selection in selectionArr)
            {
                var holder = cachedOrder.FirstOrDefault(c => c.Value == selection.position);
                selection.position = holder.Key;
            }
        }

        return selectionArr.OrderBy(s => s.position).ToList();
    }

    
    /// <summary>
    /// Compares the sorted answers with the sorted original positions of the selections marked as
    /// answers. Callers must therefore pass original positions, not the relabelled ones. Duplicates
    /// count: ["A","A"] does not match ["A"].
    /// </summary>
    public bool IsCorrect(string[] answersArr)
    {
        var arr1 = answersArr.OrderBy(a => a).ToArray();
        var arr2 = ParseSelections()
            .Where(s => s.isAnswer)
            .Select(s => s.position).OrderBy(s => s).ToArray();

        return arr1.SequenceEqual(arr2);
    }

    public QuestionSelection GetCorrectSelection()
    {
        // Goes through GetSelections, so the returned position is the displayed label. On a
        // dynamic question with no cached order, this call also shuffles and caches the order.
        return GetSelections().FirstOrDefault(s => s.isAnswer);
    }

    public List<QuestionSelection> GetAllCorrectSelections()
    {
        return GetSelections().Where(s => s.isAnswer).ToList();
    }

    public bool IsMultipleChoice()
    {
        return Regex.Matches(selections, StringIsAnswer).Count > 1;
    }

    /// <summary>
    /// Builds a QuestionSelection from each record. A missing is_answer is treated as false, and a
    /// missing content or position becomes an empty string.
    /// </summary>
    private List<QuestionSelection> ParseSelections()
    {
        var selectionsList = new List<QuestionSelection>();
        try
        {
            foreach (Dictionary<string, object> record in Json.Deserialize(selections) as List<object>)
            {
                var selection = new QuestionSelection
                {
                    isAnswer = record.ContainsKey("is_answer") && (bool)record["is_answer"],
                    content = (record.ContainsKey("content")) ? record["content"].ToString() : string.Empty,
                    position = (record.ContainsKey("position")) ? record["position"].ToString() : string.Empty,
                };
                selectionsList.Add(selection);
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError(e.ToString());
        }
        return selectionsList;
    }
}
