/*
 * Holds daily-reward progress restored from a JSON dictionary, together with the course's reward
 * items looked up by id through PropsManager.
 */
using System;
using System.Collections.Generic;

public class DailyRewards
{
	public int receivedCount;
	public int currentDayCount;
	public bool hasReceivedToday;

	// 裏你今天的陪練仔
	public Monster GetCurrentRewardMonster
	{
		get
		{
			// Valid only while receivedCount is below courseRewards.Count; otherwise the list
			// indexer throws ArgumentOutOfRangeException.
			return courseRewards[receivedCount];
		}
	}
	public List<Monster> courseRewards = new List<Monster>();

	public void RestoreFromJson(Dictionary<string, object> jsonData)
	{
		try
		{
			// Fields are cleared first, so old data never mixes with the new. Any exception is
			// swallowed by the empty catch, which keeps whatever was set before the failure.
			ResetAll();
			receivedCount = Convert.ToInt32(jsonData["received_count"]);
			currentDayCount = Convert.ToInt32(jsonData["current_day_count"]);
			hasReceivedToday = Convert.ToBoolean(jsonData["has_received_today"]);

			// 獲取今天的陪練仔
			List<object> monsterIds = new List<object>();
			if (jsonData.ContainsKey("course_rewards") && jsonData["course_rewards"] != null)
			{
				monsterIds = jsonData["course_rewards"] as List<object>;
			}

			// A missing, null or non-list course_rewards entry leaves courseRewards empty.
			if (monsterIds == null || monsterIds.Count <= 0)
			{
				return;
			}
			foreach (object t in monsterIds)
			{
				int itemId = Convert.ToInt32(t);
				courseRewards.Add(Singleton<PropsManager>.Instance.FindPropsById(itemId));
			}
		}
		catch (Exception)
		{
		}
	}

	private void ResetAll()
	{
		receivedCount = 0;
		currentDayCount = 0;
		hasReceivedToday = false;
		courseRewards.Clear();
	}
}
