// ReSharper disable once CheckNamespace
public class Chat
{
    public string Id { get; set;}
    public string Username { get; set;}
    public string Message { get; set;}
    public string RoomId { get; set; }
    /// <summary>
    /// Filled with the raw created text from the server; never parsed here.
    /// </summary>
    public string Created { get; set;}
}
