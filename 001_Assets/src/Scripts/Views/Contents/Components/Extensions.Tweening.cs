namespace Extensions.Tweening
{
}
