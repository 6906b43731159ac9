/*
 * Holds the outcome of one answered attack: whether the answer was correct, rewards, damage,
 * healing, the hexagons affected and data for the animation. The tutorial factory returns a fixed
 * result with no rewards, no damage, no owner change and battle_type 1.
 */
using SimpleJSON;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AttackResult
{
    public readonly List<object> sub_questions = new List<object>();
    public readonly List<string> damageDetail = new List<string>();
    public readonly Dictionary<string, List<float>> explosionHexs = new Dictionary<string, List<float>> ();
    public Hexagon animationHexagon = null;
    public string status = "";
    public string landType = "";
    public string effectType = "";
    public bool correct { get; set; }
    public bool need_update_quota { get; set; }
    public bool hexagon_owner_changed { get; set; }
    public readonly List<Hexagon> affectedHexagons = new List<Hexagon>();
    public bool has_props { get; set; }
    public int money { get; set; }
    public int exp { get; set; }
    public int level_up_data { get; set; }
    public int total_damage { get; set; }
    public int monster_id { get; set; }
    public int battle_type { get; set; }
    public int heal_value { get; set; }
    public bool isCriticalDamage { get; set; }

    /// <summary>
    /// The tutorial choice question marks position "A" as its only correct selection, so correct is
    /// true exactly when "A" is among the given answers. Any other answers, or duplicates, make no
    /// difference.
    /// </summary>
    public static AttackResult GetTutorialAttackResult(IEnumerable<string> answers) {
        return new AttackResult() {
            correct = answers.Contains("A"),
            need_update_quota = false,
            hexagon_owner_changed = false,
            has_props = false,
            money = 0,
            exp = 0,
            level_up_data = 0,
            total_damage = 0,
            battle_type = 1 };
    }
}
