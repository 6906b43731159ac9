/*
 * Fills one mission status block: name, exam answer state, percentage, the locked next sub-mission
 * and status icons. The same component serves the exam, general and continuous panels, so each
 * optional widget is checked for null and skipped when the block lacks it.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class MissionDetailStatus : MonoBehaviour
{
	[SerializeField]
	private Text txtName;
	[SerializeField]
	private Text txtTestStatus;
	[SerializeField]
	private Text txtTestProgress;
	[SerializeField]
	private Text txtPercentage;
	[SerializeField]
	private Text txtLockMissionName;
	[SerializeField]
	private Image imgProgressBar;
	[SerializeField]
	private Image imgStatusNormal;
	[SerializeField]
	private Image imgStatusPause;
	[SerializeField]
	private Image imgStatusActive;

	private Mission _mission;

	public void Init(Mission mission)
	{
		if (!gameObject.activeSelf)
		{
			return;
		}
		_mission = mission;
		// Continuous missions show the "name" entry of their first sub-mission instead of the
		// mission name.
		txtName.text = (_mission.IsContinousMission() ? _mission.GetFirstSubmissionData()["name"].ToString() :  _mission.name);
		
		if (txtTestStatus != null)
		{
			txtTestStatus.text = ((!_mission.reach_threshold) ? ScriptLocalization.Get("Mission/Hint/Unanswered") : ScriptLocalization.Get("Mission/Hint/Answered"));
			string text = string.Empty;
			string accuracyRate = ScriptLocalization.Get("Mission/Hint/AccuracyRate");
			// Before the threshold is reached the line reads the accuracy label plus "0/total",
			// whatever correct_count holds.
			if (_mission.reach_threshold)
			{
				string correctCount = $"<color=\"#AF272D\">{_mission.correct_count}</color>";
				string total = $"/<color=\"#20803D\">{_mission.total}</color>";
				text = accuracyRate + correctCount + total;
			}
			else
			{
				text = accuracyRate + $"<color=\"#20803D\">0/{_mission.total}</color>";
			}
			txtTestProgress.text = text;
		}
		if (txtPercentage != null)
		{
			// Progress 0.456 gives "45.6%".
			txtPercentage.text = (_mission.progress * 100f).ToString("f1") + "%";
		}
		if (txtLockMissionName != null)
		{
			// The second sub-mission's name is shown, and its parent object is hidden when there
			// are fewer than two sub-missions.
			if (_mission.sub_missions.Count > 1)
			{
				txtLockMissionName.text = _mission.sub_missions[1]["name"].ToString();
			}
			txtLockMissionName.transform.parent.gameObject.SetActive(_mission.sub_missions.Count > 1);
		}
		if (imgProgressBar != null)
		{
			imgProgressBar.fillAmount = _mission.IsContinousMission() ?  System.Convert.ToSingle(_mission.GetFirstSubmissionData()["progress"]) : _mission.progress;
		}
		if (imgStatusNormal != null)
		{
			imgStatusNormal.enabled = _mission.IsNewMission();
		}
		if (imgStatusActive != null)
		{
			imgStatusActive.enabled = _mission.IsCurrentMission();
		}
		if (imgStatusPause != null)
		{
			imgStatusPause.enabled = _mission.IsPauseMission();
		}
	}
}
