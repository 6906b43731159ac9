namespace Valderix.Custom
{
}
