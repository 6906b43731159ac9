/*
 * One row in the mission list. InitMissionItem activates the row, stores the mission and the click
 * handler, and sets the frames, status icons, flags, type label and progress. Clicking either
 * frame passes the stored mission to that handler. Reset clears the visual state, drops the
 * handler and hides the row so it can be initialised again with another mission.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class MissionItem : MonoBehaviour
{
	[SerializeField]
	private Image frameActive;
	[SerializeField]
	private Image frameNormal;
	[SerializeField]
	private Image statusNormal;
	[SerializeField]
	private Image statusPause;
	[SerializeField]
	private Image statusActive;
	[SerializeField]
	private PropImage imgMonster;
	[SerializeField]
	private Image flagBlue;
	[SerializeField]
	private Image flagRed;
	[SerializeField]
	private Text textMissionType;
	[SerializeField]
	private Text textMissionName;
	[SerializeField]
	private GameObject noGiftCover;
	[SerializeField]
	private GameObject testProgress;
	[SerializeField]
	private GameObject generalProgress;

	private Mission _mission;

	private event MissionPanel.OnShowDetailHandler _onShowMissionDetail;

	void Start()
	{
		// Both frames need a Button component; either one sends the same detail request.
		frameActive.gameObject.GetComponent<Button>().onClick.AddListener(SendShowingDetailRequest);
		frameNormal.gameObject.GetComponent<Button>().onClick.AddListener(SendShowingDetailRequest);
	}

	/// <summary>
	/// Does nothing after Reset, because Reset clears the handler.
	/// </summary>
	private void SendShowingDetailRequest()
	{
		_onShowMissionDetail?.Invoke(_mission);
	}

	/// <summary>
	/// Exam missions show the testProgress block. There, "Unanswered" replaces the "0/total" form
	/// the detail panel uses.
	/// </summary>
	private void SetMissionProgress()
	{
		testProgress.SetActive(_mission.IsTestMission());
		generalProgress.SetActive(!_mission.IsTestMission());
		if (_mission.IsTestMission())
		{
			string text = string.Empty;
			if (_mission.reach_threshold)
			{
				string accuracyRate = ScriptLocalization.Get("Mission/Hint/AccuracyRate");
				string correctCount = $"<color=\"#AF272D\">{_mission.correct_count}</color>";
				string total = $"/<color=\"#20803D\">{_mission.total}</color>";
				text = accuracyRate + correctCount + total;
			}
			else
			{
				text = ScriptLocalization.Get("Mission/Hint/Unanswered");
			}
			testProgress.GetComponentInChildren<Text>().text = text;
		}
		else if (_mission.IsContinousMission())
		{
			// Float division of finished over total sub-missions: 3 of 4 gives 0.75, a bar fill of
			// 0.75 and the text "75.0%".
			float progress = (float)_mission.finished_sub_missions_count / _mission.sub_missions_count;
			generalProgress.FindChild("FillProgress").GetComponent<Image>().fillAmount = progress;
			generalProgress.GetComponentInChildren<Text>().text = (progress * 100f).ToString("f1") + "%";
		}
		else
		{
			generalProgress.FindChild("FillProgress").GetComponent<Image>().fillAmount = _mission.progress;
			generalProgress.GetComponentInChildren<Text>().text = (_mission.progress * 100f).ToString("f1") + "%";
		}
	}

	public void InitMissionItem(Mission mission, MissionPanel.OnShowDetailHandler onClickDelegate)
	{
		gameObject.SetActive(value: true);
		_mission = mission;
		_onShowMissionDetail = onClickDelegate;
		frameActive.enabled = _mission.IsCurrentMission();
		frameNormal.enabled = !_mission.IsCurrentMission();
		statusNormal.enabled = _mission.IsNewMission();
		statusPause.enabled = _mission.IsPauseMission();
		statusActive.enabled = _mission.IsCurrentMission();
		// The monster image changes only for reward missions. Otherwise noGiftCover is shown over
		// the image left from earlier use.
		if (_mission.HasReward())
		{
			imgMonster.SetPropImageData(Singleton<PropsManager>.Instance.GetPropImageData(mission.Reward().id));
		}
		noGiftCover.SetActive(!_mission.HasReward());
		flagBlue.enabled = _mission.IsTestMission() || _mission.IsContinousMission();
		flagRed.enabled = _mission.IsNewMission() && !_mission.IsTestMission() && !_mission.IsContinousMission();
		if (_mission.IsTestMission())
		{
			textMissionType.text = ScriptLocalization.Get("Mission/Mode/Exam");
		}
		else if (_mission.IsContinousMission())
		{
			textMissionType.text = ScriptLocalization.Get("Mission/Mode/Continous");
		}
		else if (_mission.IsNewMission())
		{
			textMissionType.text = "New";
		}
		else
		{
			textMissionType.text = string.Empty;
		}
		textMissionName.text = mission.name;
		SetMissionProgress();
	}

	/// <summary>
	/// Turns off every flag and icon, empties the type label and hides both progress blocks and the
	/// row. The mission name and monster image are left as they were.
	/// </summary>
	public void Reset()
	{
		frameActive.enabled = false;
		frameNormal.enabled = false;
		statusNormal.enabled = false;
		statusPause.enabled = false;
		statusActive.enabled = false;
		flagBlue.enabled = false;
		flagRed.enabled = false;
		_onShowMissionDetail = null;
		textMissionType.text = string.Empty;
		testProgress.SetActive(value: false);
		generalProgress.SetActive(value: false);
		noGiftCover.SetActive(value: false);
		gameObject.SetActive(value: false);
	}
}
