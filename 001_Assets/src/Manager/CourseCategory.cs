/// <summary>
/// Course categories (Course.category) as the server numbers them.
/// </summary>
public static class CourseCategory
{
    public const int MsiaCategory = 1;
}
