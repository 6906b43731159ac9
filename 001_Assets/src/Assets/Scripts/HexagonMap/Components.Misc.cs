namespace Components.Misc
{
}
