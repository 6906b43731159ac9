/// <summary>
/// Land actions (the server's effect name in PascalCase): the hex effect played on the lands it hits, and its delay in seconds.
/// </summary>
public enum HexagonActionEnum
{
    [EnumDataList("Water", "1")]
    DeepSeaBeastsAttack
}
