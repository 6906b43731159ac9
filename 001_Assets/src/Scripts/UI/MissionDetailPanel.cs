/*
 * Shows one mission in a modal and runs its start, pause and complete actions. InitMissionDetail
 * stores the mission and fills the view. The buttons wired in Start open confirm dialogs or call
 * MissionCenter, then report the result through the single handler each Add...Listener method
 * stores. Every action reads the stored _mission, so InitMissionDetail must run before any button
 * is pressed.
 */
using System.Text;
using Valderix;
using AnalyticsEvents = Valderix.AnalyticsEvents;
using TMPro;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;
using ModalType = Modal.ConfirmType;
using I2.Loc;

public class MissionDetailPanel : ModalBounce
{
	[SerializeField]
	private Button btnExit;
	[SerializeField]
	private PropImage imgMonster;
	[SerializeField]
	private Image flagBlue;
	[SerializeField]
	private Image flagRed;
	[SerializeField]
	private CommonButton btnStart;
	[SerializeField]
	private CommonButton btnParse;
	[SerializeField]
	private CommonButton btnComplete;
	[SerializeField]
	private GameObject rewardGroup;
	[SerializeField]
	private Text txtAssigner;
	[SerializeField]
	private Text txtDescription;
	[SerializeField]
	private Text txtDeadline;
	[SerializeField]
	private Text txtReward;
	[SerializeField]
	private Text txtFinishers;
	[SerializeField]
	private Text txtRemainReward;
	[SerializeField]
	private Text textMissionType;
	[SerializeField]
	private MissionDetailStatus panelQuiz;
	[SerializeField]
	private MissionDetailStatus panelGeneral;
	[SerializeField]
	private MissionDetailStatus panelContinous;

	/// <summary>
	/// Callback types handed the panel's current mission after each action succeeds; the handlers
	/// are set through the Add...Listener methods at the end of the class.
	/// </summary>
	public delegate void OnMissionStart(Mission mission);

	public delegate void OnMissionPause(Mission mission);

	public delegate void OnMissionComplete(Mission mission);

	public delegate void OnMissionGetReward(Mission mission);

	private Mission _mission;

	private const string ExamModeHint1 = "Question/Exam/ExamModeHint1";
	private const string ExamModeHint2 = "Question/Exam/ExamModeHint2";
	private const string ExamModeHint3 = "Question/Exam/ExamModeHint3";
	private const string ExamQuestionCountKey = "{COUNT}";
	
    private event OnMissionStart _onMissionStartHandler;

	private event OnMissionPause _onMissionPauseHandler;

	private event OnMissionComplete _onMissionCompleteHandler;

	private event OnMissionGetReward _onMissionGetRewardHandler;

	private void Start()
	{
		AddListeners();
	}

	private void AddListeners()
	{
		btnExit.onClick.AddListener(ResetPanel);
		btnStart.AddClick(BeforeStartMission);
		btnParse.AddClick(BeforePauseMission);
		btnComplete.AddClick(BeforeCompleteMission);
	}

	private void ResetPanel()
	{
		Hide();
	}

	/// <summary>
	/// Rebuilds every widget from _mission. Buttons: Start shows for a new mission or a paused one
	/// with progress below 1. Pause shows for the current mission below 1. Complete shows once
	/// progress reaches 1. For example, a paused mission at progress 1.0 shows only Complete.
	/// </summary>
	private void InitUi()
	{
		btnStart.gameObject.SetActive(_mission.IsNewMission() || (_mission.IsPauseMission() && _mission.progress < 1));
		btnParse.gameObject.SetActive(_mission.IsCurrentMission() && _mission.progress < 1);
		btnComplete.gameObject.SetActive(_mission.progress >= 1);
		// Each status panel is activated before Init is called on all three, because
		// MissionDetailStatus.Init returns at once when its object is inactive; only the matching
		// panel is filled.
		panelQuiz.gameObject.SetActive(_mission.IsTestMission());
		panelGeneral.gameObject.SetActive(!_mission.IsTestMission() && !_mission.IsContinousMission());
		panelContinous.gameObject.SetActive(_mission.IsContinousMission());
		panelQuiz.Init(_mission);
		panelGeneral.Init(_mission);
		panelContinous.Init(_mission);
		txtAssigner.text = string.IsNullOrEmpty(_mission.assigner) ? string.Empty : _mission.assigner;
		txtDescription.text = string.IsNullOrEmpty(_mission.description) ? ScriptLocalization.Get("Mission/Hint/NoDescription") : _mission.description;
		txtDeadline.text = _mission.remain_text;
		rewardGroup.SetActive(_mission.HasReward());
		// Reward texts and the monster image are set only when a reward exists; otherwise
		// rewardGroup is hidden and the old values stay.
		if (_mission.HasReward())
		{
			txtReward.text = _mission.Reward().GetTranslatedName();
			txtFinishers.text = _mission.num_of_finishers.ToString();
			txtRemainReward.text = _mission.remain_rewards.ToString();
			imgMonster.SetPropImageData(Singleton<PropsManager>.Instance.GetPropImageData(_mission.Reward().id));
		}
		// The blue flag marks exam and continuous missions; the red flag marks only new general
		// missions.
		flagBlue.enabled = _mission.IsTestMission() || _mission.IsContinousMission();
		flagRed.enabled = _mission.IsNewMission() && !_mission.IsTestMission() && !_mission.IsContinousMission();
		// The checks run in order, so an exam label wins over continuous, and continuous wins over
		// "New".
		if (_mission.IsTestMission())
		{
			textMissionType.text = ScriptLocalization.Get("Mission/Mode/Exam");
			return;
		}
		if (_mission.IsContinousMission())
		{
			textMissionType.text = ScriptLocalization.Get("Mission/Mode/Continous");
			return;
		}
		if (_mission.IsNewMission())
		{
			textMissionType.text = "New";
			return;
		}
		textMissionType.text = string.Empty;
	}

	/// <summary>
	/// If another mission is running, the player confirms first and PauseBeforeStart pauses it
	/// before starting this one.
	/// </summary>
	private void BeforeStartMission()
	{
		if (Singleton<MissionCenter>.Instance.HasOnGoingMission())
		{
			Singleton<ModalFactory>.Instance.ShowConfirm(ModalType.YesNo, ScriptLocalization.Get("Mission/Tip/PauseMissionBeforeStart"), PauseBeforeStart);
		}
		else
		{
			StartOrShowConfirm();
		}
	}

	private void BeforePauseMission()
	{
		Singleton<ModalFactory>.Instance.ShowConfirm(ModalType.YesNo, ScriptLocalization.Get("Mission/Confirm/PauseMission"), PauseMission);
	}

	/// <summary>
	/// Ends the mission on the server and hides the panel. A reward mission then only raises the
	/// reward handler. Any other mission raises the complete handler and shows a tip. Nothing
	/// happens unless _mission.IsComplete().
	/// </summary>
	private async void BeforeCompleteMission()
	{
		if (!_mission.IsComplete())
		{
			return;
		}
		Singleton<AnalyticsManager>.Instance.Log(_mission.HasReward() ? AnalyticsEvents.MissionEvents.ClickGetReward() : AnalyticsEvents.MissionEvents.ClickCompleteMission());
		await CompleteMission();
		Hide();
		string text = ScriptLocalization.Get("Mission/Tip/NiceMissionComplete");
		if (_mission.HasReward())
		{
			_onMissionGetRewardHandler?.Invoke(_mission);
		}
		else
		{
			_onMissionCompleteHandler?.Invoke(_mission);
			Singleton<ModalFactory>.Instance.ShowTip(text);
		}
	}

	/// <summary>
	/// Exam missions need a yes on the exam hint before StartMission runs; other missions start at
	/// once.
	/// </summary>
	private void StartOrShowConfirm()
	{
		if (_mission.IsTestMission())
		{
			Singleton<ModalFactory>.Instance.ShowConfirm(ModalType.YesNo, GetExamMessage(), StartMission);
		}
		else
		{
			StartMission();
		}
	}

	/// <summary>
	/// Builds hint 1 and a newline, then hint 2 with "{COUNT}" replaced by the question total, then
	/// hint 3. Hint 2 is left out when total is 0 or less. With total 10, "{COUNT}" becomes "10".
	/// </summary>
	private string GetExamMessage()
	{
		StringBuilder stringBuilder = new StringBuilder(ScriptLocalization.Get(ExamModeHint1) + '\n');
		if (_mission.total > 0)
		{
			stringBuilder.Append(ScriptLocalization.Get(ExamModeHint2).Replace(ExamQuestionCountKey, _mission.total.ToString()));
		}
		stringBuilder.Append(ScriptLocalization.Get(ExamModeHint3));
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Hides the panel, then asks the server to start. For an exam, the response is passed to
	/// AttackManager.ParseResumeFight before switching to the answer screen. Other missions just
	/// close the loading modal. On failure the loading modal is closed and the exception message is
	/// shown as a tip.
	/// </summary>
	private async void StartMission()
	{
		Hide();
		Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.MissionEvents.ClickStartMission());
		try
		{
			ServerResponse rep = await Singleton<MissionCenter>.Instance.StartMission(_mission.id);
			_onMissionStartHandler?.Invoke(_mission);
			if (!_mission.IsTestMission())
			{
				Singleton<ModalFactory>.Instance.HideLoadingModal();
			}
			else
			{
				Singleton<AttackManager>.Instance.ParseResumeFight(rep);
				Singleton<ScenesController>.Instance.SwitchScreen("HexagonMap", "AnswerQuestion", false);
			}
		}
		catch (System.Exception ex)
		{
			Singleton<ModalFactory>.Instance.HideLoadingModal();
			Singleton<ModalFactory>.Instance.ShowTip(ex.Message, null, null, TextAlignmentOptions.TopLeft);
		}
	}

	private async void PauseMission()
	{
		Hide();
		Singleton<AnalyticsManager>.Instance.Log(AnalyticsEvents.MissionEvents.ClickPauseMission());
		Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes, "");
		try
		{
			await Singleton<MissionCenter>.Instance.PauseMission(_mission.id);
			_onMissionPauseHandler?.Invoke(_mission);
		}
		catch (System.Exception ex)
		{
			Singleton<ModalFactory>.Instance.ShowTip(ex.Message, null, null, TextAlignmentOptions.TopLeft);
		}
	}

	/// <summary>
	/// Calls StartMission directly rather than StartOrShowConfirm, so no exam hint confirm appears
	/// on this path.
	/// </summary>
	private async void PauseBeforeStart()
	{
		Hide();
		await Singleton<MissionCenter>.Instance.PauseCurrentMission();
		StartMission();
	}

	private async UniTask CompleteMission()
	{
		await Singleton<MissionCenter>.Instance.FinishMission(_mission.id);
	}

	public void InitMissionDetail(Mission mission)
	{
		_mission = mission;
		InitUi();
	}

	/// <summary>
	/// Assigns rather than adds, so each of these four setters keeps only the last handler given.
	/// </summary>
	public void AddOnMissionStartListener(OnMissionStart action)
	{
		_onMissionStartHandler = action;
	}

	public void AddOnMissionPauseListener(OnMissionPause action)
	{
		_onMissionPauseHandler = action;
	}

	public void AddOnMissionCompleteListener(OnMissionComplete action)
	{
		_onMissionCompleteHandler = action;
	}

	public void AddOnMissionGetRewardListener(OnMissionGetReward action)
	{
		_onMissionGetRewardHandler = action;
	}
}
