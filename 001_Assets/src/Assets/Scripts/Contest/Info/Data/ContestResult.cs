/// <summary>
/// Holds one player's end-of-contest figures: identity, win or draw, money gained and answer
/// totals.
/// </summary>
public class ContestResult 
{
	public int uid;
	public int gcId;
	public bool isWinner;
	public bool isDraw;
	public string nickname;
	public int gainMoney;
	public int characterId;
	public int numCorrect;
	public int numIncorrect;
	public int maxAccumCorrect;
	public int totalScore;
}
