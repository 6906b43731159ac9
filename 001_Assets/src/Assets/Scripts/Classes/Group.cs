/// <summary>
/// Holds a group's name and its leader's name as plain public fields.
/// </summary>
public class Group
{
    public string name;
    public string leadersName;
}
