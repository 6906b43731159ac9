/// <summary>
/// Records one contest answer: question id, whether it was correct, and the answer given; qid stays
/// -1 and answer stays empty when they are not supplied.
/// </summary>
public class ContestAnswer
{
	public int qid = -1;
	public bool isCorrect;
	public string answer = "";

	public ContestAnswer()
	{}

	public ContestAnswer(bool isCorrect, string answer)
	{
		this.isCorrect = isCorrect;
		this.answer = answer;
	}

	public ContestAnswer(int qid, bool isCorrect, string answer)
	{
		this.qid = qid;
		this.isCorrect = isCorrect;
		this.answer = answer;
	}
}
