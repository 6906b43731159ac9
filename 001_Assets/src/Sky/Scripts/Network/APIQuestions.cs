/*
 * Builds question requests: an explanation from /api/questions and a question's exam data from
 * /questions.
 */
using BestHTTP;

public class APIQuestions
{
    private static string Module
    {
        get
        {
            return $"{ServerDef.Host}/api/questions";
        }
    }

    private static string ModuleMaterial
    {
        get
        {
            return $"{ServerDef.Host}/questions";
        }
    }

    public static ValderixRequest Explanation(int questionId)
    {
        var module = $"{Module}/explanation/{questionId.ToString()}";
        return new ValderixRequest(module);
    }

    public static ValderixRequest ExamQuestion(int questionId)
    {
        // Requests the .json form with type=exam and client_type=app in the query, and passes 20
        // and 1 as further arguments.
        var module = $"{ModuleMaterial}/{questionId.ToString()}.json?type=exam&client_type=app";
        return new ValderixRequest(module, null, true, 20, 1);
    }
}
