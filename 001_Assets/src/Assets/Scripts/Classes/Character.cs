/*
 * Holds one playable character's data and maps a race to a display name. The image methods pass
 * the character's key to CharacterManager, and the skill methods read abilities by position.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Character
{
    public const string KeyLife = "life";
    public const string KeyRecovery = "recovery";
    public const string KeyWealth = "wealth";
    public const string KeyHonor = "honor";
    public const string KeyAttack = "attack";
    public const string KeyEnergy = "energy";

    public int id;
    public string key;
    public Dictionary<string, int> abilities;
    public string name;
    public string race;
    public string type;


    private static readonly Dictionary<string, string> CharacterRaceNameMap = new Dictionary<string, string>
    {
        {"antelope", "sophie"},
        {"cat", "kachina"},
        {"cheetah", "amir"},
        {"eagle", "mia"},
        {"lizard", "maro"},
        {"wolf", "baatar"}
    };

    /// <summary>
    /// Returns the mapped name, so "wolf" gives "baatar"; an unmapped race comes back unchanged, so
    /// "fox" gives "fox". A null race throws from ContainsKey.
    /// </summary>
    public static string GetCharacterNameFromRace(string characterRace)
    {
        return !CharacterRaceNameMap.ContainsKey(characterRace)
            ? characterRace
            : CharacterRaceNameMap[characterRace];
    }

    public Sprite GetImageLargeSprite()
    {
        return Singleton<CharacterManager>.Instance.GetCharacterImageLarge(key);
    }

    public void OpenPanelCharacterSprite(GameObject parent)
    {
        Singleton<CharacterManager>.Instance.OpenCharacterImage(key, parent);
    }

    public Sprite GetTopButtonSprite()
    {
        return Singleton<CharacterManager>.Instance.GetCharacterImageTopBoard(key);
    }

    /// <summary>
    /// The index counts through the dictionary's enumeration order, not by key, and an index at or
    /// past the count throws.
    /// </summary>
    public int GetSkill(int index)
    {
        return abilities.ElementAt(index).Value;
    }

    /// <summary>
    /// True only for a strictly positive value, so an ability of zero or below is not special.
    /// </summary>
    public bool IsSpecialAbility(int index)
    {
        var value = abilities.ElementAt(index).Value;
        return value > 0;
    }
}
