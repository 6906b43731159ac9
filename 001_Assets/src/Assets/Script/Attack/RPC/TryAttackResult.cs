/*
 * Carries the outcome of an attack attempt: an integer result and battle type that match the
 * nested enums when cast, the target coordinates, timing and the question list for the fight. The
 * constructor sets only the coordinates. The static tutorial factory fills every other field with
 * fixed values and gets its questions from QuestionManager.
 */
using System.Collections.Generic;

public class TryAttackResult
{
    /// <summary>
    /// Stored as an int holding an AttackResult value, so callers cast to the enum to compare.
    /// </summary>
    public int Result { get; set; }
    /// <summary>
    /// Stored as an int holding an AttackBattleType value; the tutorial factory sets Tutorial.
    /// </summary>
    public int BattleType { get; set; }
    public int AttackX { get; set; }

    public int AttackY { get; set; }

    public int OrgOwnerGcId { get; set; }

    public bool IsAttackMonster { get; set; }

    public float RemainSeconds { get; set; }

    public List<Question> AttackQuestions { get; set; }

    /// <summary>
    /// null 代表不啟動
    /// </summary>
    public TutorialAttack TutorialAttack {  get; set; }

    public enum AttackResult
    {
        Unknown = -1,
        Success = 0,
        FailNoQuota = 1,
        FailNoEnoughQ = 2
    }

    public enum AttackBattleType
    {
        Unknown = -1,
        Attack = 0,
        Train = 1,
        Practice = 2,
        Tutorial = 3
    }

    public TryAttackResult(int attackX, int attackY)
    {
        AttackX = attackX;
        AttackY = attackY;
    }

    public static TryAttackResult GetTutorialTryAttackResult(int x, int y, TutorialAttack tutAttack)
    {
        var result = new TryAttackResult(x, y)
        {
            Result = (int)AttackResult.Success,
            BattleType = (int)AttackBattleType.Tutorial,
            IsAttackMonster = false,
            RemainSeconds = -1,
            AttackQuestions = QuestionManager.Instance.SaveQuestionTutorialToSqLite(),
            TutorialAttack = tutAttack
        };
        return result;
    }
}
