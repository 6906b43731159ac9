namespace MapThemeManage
{
}
