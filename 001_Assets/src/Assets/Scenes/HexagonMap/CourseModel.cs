namespace CourseModel
{
}
