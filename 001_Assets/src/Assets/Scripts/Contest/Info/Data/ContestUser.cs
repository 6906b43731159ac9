/// <summary>
/// Plain holder for one contest player's state, name, answer counts, socket id and character; its
/// lowercase state constants match those in ArenaPlayer.
/// </summary>
public class ContestUser 
{
	public const string UserStateWaiting = "waiting";
	public const string UserStateLoading = "loading";
	public const string UserStateReady = "ready";
	public const string UserStateAnswering = "answering";
	public const string UserStateResult = "result";
	public const string UserStateLeft = "left";
	public const string UserStatePending = "pending";

	public int id;
	public string status;
	public string name;
	public int numCorrect;
	public int numIncorrect;
	public string socketId;
	public int characterId;
	public string resumeDeadline;
}
