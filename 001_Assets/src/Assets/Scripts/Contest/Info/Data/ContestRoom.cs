/*
 * Plain holder for a contest room's state string, question counters and ContestUser list; no
 * parsing happens here.
 */
using System.Collections.Generic;

public class ContestRoom
{
	public const string RoomStateWaitPlayers = "waitPlayers";
	public const string RoomStateWaitLoading = "waitLoading";
	public const string RoomStatePkAnswering = "pkAnswering";
	public const string RoomStatePkResult = "pkResult";
	
	public string id;
	public string status;
	public int maxPlayers;
	public int maxQuestions;
	public int curQuestion;
	public List<ContestUser> players;
}
