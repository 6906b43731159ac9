/// <summary>
/// Number art sets for ImageNumberUtil: the Resources path of each digit's sprite ({0} = the digit).
/// </summary>
public enum ImageNumberType
{
    [EnumDataList("Images/LevelUp/number_{0}")]
    LevelUp
}
