namespace Commons
{
}
