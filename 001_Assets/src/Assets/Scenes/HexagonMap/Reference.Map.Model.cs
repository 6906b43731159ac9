namespace Reference.Map.Model
{
}
