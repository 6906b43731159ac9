namespace PagamoDataModel.Course
{
}
