/// <summary>
/// Loading tips (index of GameTips/Tips{index + 1}) that show a character.
/// </summary>
public enum GameTipsEnum
{
    DefenceSystem = 2,
    CharacterAttributes = 3
}
