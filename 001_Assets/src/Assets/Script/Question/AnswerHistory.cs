/// <summary>
/// 紀錄已結作答結果的類別
/// </summary>
public class ReadingHistory
{
    /// <summary>
    /// Table names a history can hold in questionTable. A history is looked up by qId together with
    /// qType.
    /// </summary>
    public const string TableQuestion = "question_choice";
    public const string TableEssay = "question_basics";

    /// <summary>
    /// 問題ID
    /// </summary>
    public int qId;

    /// <summary>
    /// 問題類型
    /// </summary>
    public int qType;

    /// <summary>
    /// 問題類型
    /// </summary>
    public string questionTable;

    /// <summary>
    /// 答案
    /// </summary>
    public string[] answer;

    /// <summary>
    /// 是否回答正確
    /// </summary>
    public bool isCorrect;

    /// <summary>
    /// 是否有作答過
    /// </summary>
    public bool isAnswered;

    /// <summary>
    /// 題型為申論題 答案是否有被點開過
    /// </summary>
    public bool isAnswerOpen;
}
