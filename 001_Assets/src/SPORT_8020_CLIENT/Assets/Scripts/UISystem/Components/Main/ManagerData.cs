namespace ManagerData
{
}
