/// <summary>
/// 作答結果
/// </summary>
public class QuestionResult
{
    /// <summary>
    /// 題目ID
    /// </summary>
    public int questionId;

    public bool isPending;

    /// <summary>
    /// 用來判定問題是否答對
    /// </summary>
    public bool isCorrect;
}
