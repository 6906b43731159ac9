/*
 * Models a fill-in question, reused for essays, built from either an explanation payload or a
 * plain id and content record.
 */
using System.Collections.Generic;

public class QuestionFillin {
    public int id { get; set; }
    public string content { get; set; }
    public string explanation { get; set; }
    public string MediaExplanation { get; set; }
    public bool HasMediaExplanation => !string.IsNullOrEmpty(MediaExplanation);
    public string answers { get; set; }

    public static QuestionFillin NewFromExplanation(Dictionary<string, object> jsonData, bool isEssay = false)
    {
        var result = new QuestionFillin();
        // isEssay chooses which nested object holds id, content, explanation and media. The outer
        // object is otherwise the same.
        var jsonBasic = isEssay ?
            (Dictionary<string, object>)jsonData["essay_q"] :
            (Dictionary<string, object>)jsonData["fill_in_q"];

        result.id = System.Convert.ToInt32(jsonBasic["id"]);
        // Answers are optional on the outer object, and an empty string stands in when the key is
        // absent. The nested keys are still required.
        result.answers = jsonData.ContainsKey("answers") ? jsonData["answers"].ToString(): string.Empty;
        result.content = jsonBasic["content"].ToString();
        result.explanation = jsonBasic["explanation"].ToString();
        // A null media_explanation leaves HasMediaExplanation false, but a missing key throws.
        result.MediaExplanation = jsonBasic["media_explanation"]?.ToString();
        return result;
    }

    public static QuestionFillin FromJson(Dictionary<string, object> jsonData)
    {
        return new QuestionFillin
        {
            id = System.Convert.ToInt32(jsonData["id"]),
            content = jsonData["content"].ToString(),
        };
    }
}
