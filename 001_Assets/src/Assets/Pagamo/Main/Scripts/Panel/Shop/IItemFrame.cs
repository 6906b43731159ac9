/// <summary>
/// A marker interface without members; classes implement it only to share this type.
/// </summary>
public interface IItemFrame
{
}
