namespace CardAndPages
{
}
