/// <summary>
/// 從map/refresh 回覆中解析出的資料
/// </summary>
public interface IAttribute
{
}
