/// <summary>
/// 解析器: 把map/refresh 回覆的一部分解析成 TOut
/// </summary>
public interface IDecode<TIn, TOut>
{
  /// <summary>
  /// MapSettingDecoder, for one, throws when a key it needs is missing.
  /// </summary>
  TOut Decode(TIn jsonData);
}
