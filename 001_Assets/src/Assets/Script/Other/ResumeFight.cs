using System.Collections.Generic;

/// <summary>
/// Holds the same three fight-state fields that TryAttackResult carries.
/// </summary>
public class ResumeFight
{
    /// <summary>
    /// 判斷是已經進入戰鬥
    /// </summary>
    public bool IsAttackMonster { get; set; }

    /// <summary>
    /// 剩餘的秒數
    /// </summary>
    public float RemainSeconds { get; set; }

    /// <summary>
    /// 攻擊用的題目
    /// </summary>
    public List<Question> AttackQuestions { get; set; }
}
