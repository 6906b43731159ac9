/// <summary>
/// 選擇物件
/// </summary>
public class QuestionSelection
{
    /// <summary>
    /// 是否為解答
    /// </summary>
    public bool isAnswer { get; set; }

    /// <summary>
    /// A-D的選項
    /// </summary>
    public string content { get; set; }

    /// <summary>
    /// 放置的位置
    /// </summary>
    public string position { get; set; }
}
