/// <summary>
/// An item (monster, prop, terrain, material) in a game character's backpack.
/// </summary>
public class BackpackItem
{
    public int id;
    public int count;
    public int countInBag;
    public int monsterId;
    public int gamecharacterId;

    public Monster monster => Singleton<PropsManager>.Instance.FindPropsById(monsterId);
}
