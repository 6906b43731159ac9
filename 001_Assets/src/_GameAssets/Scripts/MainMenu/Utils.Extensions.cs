namespace Utils.Extensions
{
}
