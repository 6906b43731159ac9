/*
 * Records one exam answer together with the time spent on it, and serializes both with MiniJSON
 * into an object with "costTime" and "answer" keys. CostTime is an immutable list of CostDuration
 * intervals. StartNow and EndNow never change an instance; each returns a new one, so callers must
 * keep the returned value. Calls must alternate: StartNow needs the last interval unstarted or
 * ended, and EndNow needs it started and still open, each guarded by Contracts.Require. The total
 * is the sum of all intervals, so leaving a question and returning to it adds to the time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domain.Common;

public class ExamAnswer {
	public bool isCorrect;

	/// <summary>
	/// Begins as one unstarted interval, which counts as zero seconds until StartNow is called.
	/// </summary>
	public CostTime CostTime = CostTime.NotStarted;

	public List<string> answer = new List<string>();

	public string ToJsonString() {
		// costTime is the sum of all intervals in seconds; an interval still running is counted up
		// to the current moment.
		var rawData = new Dictionary<string, object> {
			{"costTime", CostTime.CostSeconds},
			{"answer", answer}
		};

		var jsonData = MiniJSON.Json.Serialize(rawData);

		return jsonData;
	}
}

public class CostTime {
	/// <summary>
	/// Folds the intervals into one total, e.g. a closed 10 s interval plus a closed 4.5 s interval
	/// gives 14.5.
	/// </summary>
	public float CostSeconds => CostDurations
		.Aggregate(0f, (costSeconds, costDuration) => costSeconds + costDuration.CostSeconds);

	private IReadOnlyList<CostDuration> CostDurations { get; }

	private CostDuration CurrentDuration => CostDurations[CostDurations.Count - 1];

	public static CostTime NotStarted => new CostTime(new[] {CostDuration.NotStarted});

	public CostTime StartNow() {
		Contracts.Require(CurrentDuration.IsNotStarted || CurrentDuration.IsEnded,
			"Can only start not started duration or start a new duration when current duration is ended");

		// The first start fills the initial unstarted slot instead of appending to the list.
		if (CurrentDuration.IsNotStarted) {
			var costDurationsWithoutLast = CostDurations
				.Take(CostDurations.Count - 1)
				.ToList();
			var currentCostDurationStarted = CurrentDuration.StartNow();

			var combined = new List<CostDuration>(costDurationsWithoutLast);
			combined.Add(currentCostDurationStarted);
			return new CostTime(combined.ToArray());
		}
		else {
			// After an ended interval, a new running interval is appended and earlier intervals
			// stay unchanged.
			var costDurationsForAppend = CostDurations.ToList();
			var newDurationStarted = CostDuration.NotStarted.StartNow();

			var combined = new List<CostDuration>(costDurationsForAppend);
			combined.Add(newDurationStarted);
			return new CostTime(combined.ToArray());
		}
	}

	public CostTime EndNow() {
		Contracts.Require(CurrentDuration.IsStarted && CurrentDuration.IsNotEnded,
			"Can only end started and not ended duration");

		var costDurationsWithoutLast = CostDurations
			.Take(CostDurations.Count - 1)
			.ToList();

		var currentCostDurationEnded = CurrentDuration.EndNow();

		var combined = new List<CostDuration>(costDurationsWithoutLast);
		combined.Add(currentCostDurationEnded);
		return new CostTime(combined.ToArray());
	}

	private CostTime(IReadOnlyList<CostDuration> costDurations) {
		CostDurations = costDurations;
	}
}

public class CostDuration {
	private DateTime? StartTime { get; }
	private DateTime? EndTime { get; }

	public bool IsStarted => StartTime != null;
	public bool IsNotStarted => !IsStarted;

	public bool IsEnded => EndTime != null;
	public bool IsNotEnded => !IsEnded;

	public float CostSeconds => (float) GetCostSeconds();

	public CostDuration StartNow() {
		return Start(DateTime.Now);
	}

	public CostDuration EndNow() {
		return End(DateTime.Now);
	}

	private CostDuration Start(DateTime startTime) {
		Contracts.Require(IsNotStarted, "Cannot start twice");
		Contracts.Require(IsNotEnded, "Cannot start ended duration");

		return new CostDuration(startTime, EndTime);
	}

	private CostDuration End(DateTime endTime) {
		Contracts.Require(IsStarted, "Cannot end not started duration");
		Contracts.Require(endTime >= StartTime, "Cannot end before started");

		return new CostDuration(StartTime, endTime);
	}

	private double GetCostSeconds() {
		if (!StartTime.HasValue) return 0;

		// An open interval is measured by ending a temporary copy at DateTime.Now, so repeated
		// reads grow while it runs.
		return EndTime.HasValue
			? (EndTime.Value - StartTime.Value).TotalSeconds
			: EndNow().GetCostSeconds();
	}

	private CostDuration(DateTime? startTime, DateTime? endTime) {
		StartTime = startTime;
		EndTime = endTime;
	}

	public static CostDuration NotStarted => new CostDuration(null, null);
}
