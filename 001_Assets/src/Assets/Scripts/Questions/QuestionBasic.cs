/*
 * Builds a basic question either from an explanation payload, which includes the answers, the
 * explanation and any media, or from a plain record holding only id and content.
 */
using SimpleJSON;
using dalteto.copilot.v2.service;
using System.Collections.Generic;

public class QuestionBasic
{
    public int id { get; set; }
    public string content { get; set; }
    public string explanation { get; set; }
    public string MediaExplanation { get; set; }
    public bool HasMediaExplanation => !string.IsNullOrEmpty(MediaExplanation);
    public string answers { get; set; }

    public static QuestionBasic NewFromExplanation(Dictionary<string, object> jsonData)
    {
        var result = new QuestionBasic();
        // The question fields sit in a nested "tf_ques" object, while answers sit on the outer
        // object. A missing key in either throws KeyNotFoundException.
        var jsonBasic = (Dictionary<string, object>)jsonData["tf_ques"];
        result.id = System.Convert.ToInt32(jsonBasic["id"]);
        result.answers = jsonData["answers"].ToString();
        result.content = jsonBasic["content"].ToString();
        result.explanation = jsonBasic["explanation"].ToString();
        // The ?. turns a null value into a null MediaExplanation, so HasMediaExplanation is false.
        // The key itself must still exist.
        result.MediaExplanation = jsonBasic["media_explanation"]?.ToString();
        return result;
    }

    public static QuestionBasic FromJson(Dictionary<string, object> jsonData) {
        return new QuestionBasic() {
            id = System.Convert.ToInt32(jsonData["id"]),
            content = jsonData["content"].ToString(),
        };
    }
}
