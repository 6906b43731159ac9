/// <summary>
/// 玩家六角獸資訊
/// </summary>
public class HexagonDataAttr : IAttribute
{
  public HexagonDtatAttrBase[] hexagonDtatAttrs;
}
