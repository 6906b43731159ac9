/*
 * Shows a character's name, race and six ability ratings, mapping each ability value to one of
 * four level sprites. It then asks the character to place its own sprite under rearObjParent.
 * SetCharacter must be called before GetCharacterId.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterPanel : MonoBehaviour
{
  private const string Level1 = "level_1";
  private const string Level2 = "level_2";
  private const string Level3 = "level_3";
  private const string Level4 = "level_4";
  
  private const int Gap1 = 10;
  private const int Gap2 = 15;
  private const int Gap3 = 20;

  public Text txtCharacterName;
  public Text txtRace;
  public Image imgLife;
  public Image imgAttack;
  public Image imgRecovery;
  public Image imgHonor;
  public Image imgWealth;
  public Image imgEnergy;
  public GameObject rearObjParent;

  private Character _character;
  
  public void SetCharacter(Character character)
  {
    _character = character;
    SetValues();
  }

  private void SetValues()
  {
    // Each of the six ability keys must exist in abilities, or the lookup throws.
    imgLife.sprite = GetValueSprite(_character.abilities["life"]);
    imgAttack.sprite = GetValueSprite(_character.abilities["attack"]);
    imgHonor.sprite = GetValueSprite(_character.abilities["honor"]);
    imgRecovery.sprite = GetValueSprite(_character.abilities["recovery"]);
    imgWealth.sprite = GetValueSprite(_character.abilities["wealth"]);
    imgEnergy.sprite = GetValueSprite(_character.abilities["energy"]);
    txtCharacterName.text = _character.name;
    txtRace.text = _character.race;

    if(_character!=null)
    {
      _character.OpenPanelCharacterSprite(rearObjParent);
    }
  }

  private static Sprite GetValueSprite(int value)
  {
    // The bands are: below 10 is level_1, 10 to 14 is level_2, 15 to 19 is level_3, and 20 and
    // above is level_4. For example, 15 fails < 10 and < 15 but passes < 20, giving level_3.
    var levelPath = Level4;
    if (value < Gap1)
    {
      levelPath = Level1;
    }
    else if (value < Gap2)
    {
      levelPath = Level2;
    }
    else if (value < Gap3)
    {
      levelPath = Level3;
    }
    
    // The sprite loads from Images/Character/ plus the level name, for example
    // Images/Character/level_3.
    return Singleton<ResourcesManager>.Instance.GetResources($"Images/Character/{levelPath}", typeof(Sprite)) as Sprite;
  }

  public int GetCharacterId()
  {
	return _character.id;
  }
  
}
