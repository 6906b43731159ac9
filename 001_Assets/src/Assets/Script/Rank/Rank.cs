/// <summary>
/// One leaderboard row: character id, number, rank and nickname.
/// </summary>
public class Rank
{
    public int gcId { get; set; }
    public int number { get; set; }
    public int rank { get; set; }
    public string nickname { get; set; }
   
}
