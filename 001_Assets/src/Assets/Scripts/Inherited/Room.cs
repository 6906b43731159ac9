// ReSharper disable once CheckNamespace
public class Room
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Owner { get; set; }
    /// <summary>
    /// Every field is filled from the getRooms reply as an unparsed string.
    /// </summary>
    public string Created { get; set; }
}
