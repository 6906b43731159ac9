/// <summary>
/// The partner's effect animations (the animator trigger names).
/// </summary>
public enum PartnerEffect
{
    Happy,
    Hide
}
