namespace Extensions.Unity
{
}
