/*
 * Shows the mission list screen: it picks a category tab, loads that category's missions into
 * reusable item views, and opens a detail panel when an item is chosen. When enabled, the panel
 * picks a category and resets the view. Tab clicks store the category in CurrentMissionTag, reset
 * the view, then reload missions and notice badges from the MissionCenter singleton. Start, quit,
 * complete and reward events from the detail panel reset and refresh the list. Some of them also
 * refresh the map or content choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Controllers.Contents;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MissionPanel : MonoBehaviour
{
	[SerializeField]
	private GameObject hintWithOwl;

	[SerializeField]
	private GameObject hintNoOwl;

	[SerializeField]
	private GameObject missionItemParent;

	[SerializeField]
	private GameObject noneVipTagGroup;

	[SerializeField]
	private GameObject vipTagGroup;

	[SerializeField]
	private MissionLoadingUI missionLoadingUi;

	[SerializeField]
	private MissionItem missionItem;

	[SerializeField]
	private MissionDetailPanel detailPanel;

	/// <summary>
	/// Pool of item views. Index 0 is the serialized template, added in Awake. Extra views are
	/// cloned from it and never removed, so the pool keeps the size of the longest list shown so
	/// far.
	/// </summary>
	private readonly List<MissionItem> _missionItems = new List<MissionItem>();

	private MissionTag _worldTag;

	private MissionTag _generalTag;

	/// <summary>
	/// Stays null when the active tag group has no child other than NormalGroup and WorldGroup.
	/// Every xpt path checks for this first.
	/// </summary>
	private MissionTag _vipTag;

	private event OnShowDetailHandler _onShowDetailHandler;

	public string CurrentMissionTag { get; set; }
    
	private void Awake()
	{
		missionLoadingUi.HideLoading();
		// Must run before AddListeners, which reads _worldTag and _generalTag without a null
		// check.
		InitTagGroup();
		AddListeners();
		_missionItems.Add(missionItem);
		_onShowDetailHandler = SwitchOnDetailPanel;
		detailPanel.AddOnMissionStartListener(OnMissionStart);
		detailPanel.AddOnMissionPauseListener(OnMissionQuit);
		detailPanel.AddOnMissionCompleteListener(OnMissionComplete);
		detailPanel.AddOnMissionGetRewardListener(OnMissionGetReward);
	}

	public void SwitchOnDetailPanel(Mission mission)
	{
		detailPanel.InitMissionDetail(mission);
		detailPanel.Show();
	}

	public async UniRx.Async.UniTask RefreshMissionData()
	{
		await RefreshMissionView();
	}

	private void InitTagGroup()
	{
		bool isShowXptMissionsTab = Singleton<CourseManager>.Instance.CurrentCourse.parameter.Config.IsShowXptMissionsTab;
		noneVipTagGroup.SetActive(!isShowXptMissionsTab);
		vipTagGroup.SetActive(isShowXptMissionsTab);
		// activeSelf was just set above, so this reads the children of whichever group the course
		// config enabled.
		List<GameObject> list = noneVipTagGroup.activeSelf ? noneVipTagGroup.GetAllChild() : vipTagGroup.GetAllChild();
		for (int i = 0; i < list.Count; i++)
		{
			switch (list[i].name)
			{
				case "NormalGroup":
					_generalTag = list[i].GetComponent<MissionTag>();
					break;
				case "WorldGroup":
					_worldTag = list[i].GetComponent<MissionTag>();
					break;
				default:
					// Any child with another name becomes the xpt tag. If there are several, the
					// last one wins.
					_vipTag = list[i].GetComponent<MissionTag>();
					break;
			}
		}
	}

	private void OnEnable()
	{
		CurrentMissionTag = (Singleton<MissionCenter>.Instance.CurrentMission() == null) ? GetAvailableMissionCategory() : Singleton<MissionCenter>.Instance.CurrentMission().category; //如果有進行中的任務則自動切到進行中的category, 沒有則由GetAvailableMissionCategory自行選擇
		InitUi();
		// Sets the map's back action to return to the previous screen while this panel is enabled.
		OnMapBackReceiver();
	}

	private void OnMapBackReceiver()
	{
		Singleton<MapMenu>.Instance.OnBackReceiverAsync(() => Singleton<ScenesController>.Instance.BackToPreviousScreenAsync());
	}

	private void AddListeners()
	{
		_worldTag.btnNormal.onClick.AddListener(delegate
		{
			ClickCategoryButtonEvent("world");
		});
		_generalTag.btnNormal.onClick.AddListener(delegate
		{
			ClickCategoryButtonEvent("general");
		});
		if (_vipTag != null)
		{
			_vipTag.btnNormal.onClick.AddListener(delegate
			{
				ClickCategoryButtonEvent("xpt");
			});
		}
	}

	private void InitUi()
	{
		ResetMissionPanel();
	}

	/// <summary>
	/// Priority is xpt (only when an xpt tag exists), then general, then world. For example, with
	/// counts 0, 0 and 3 it returns "world". If all are empty it falls back to xpt when the tag
	/// exists, otherwise general.
	/// </summary>
	private string GetAvailableMissionCategory()
	{
		if (Singleton<MissionCenter>.Instance.GetMissionsByCategory("xpt").Count > 0 && (_vipTag != null))
		{
			return "xpt";
		}
		if (Singleton<MissionCenter>.Instance.GetMissionsByCategory("general").Count > 0)
		{
			return "general";
		}
		if (Singleton<MissionCenter>.Instance.GetMissionsByCategory("world").Count > 0)
		{
			return "world";
		}

		// Uses Unity's object truth test, so a destroyed tag counts as missing.
		return !_vipTag ? "general" : "xpt";
	}

	private async UniRx.Async.UniTask RefreshMissionView()
	{
		missionLoadingUi.ShowLoading();
		await Singleton<MissionCenter>.Instance.RefreshMissionList();
		_worldTag.imgNotice.SetActive(Singleton<MissionCenter>.Instance.IsNewMissionInCategory("world"));
		_generalTag.imgNotice.SetActive(Singleton<MissionCenter>.Instance.IsNewMissionInCategory("general"));
		if (_vipTag != null)
		{
			_vipTag.imgNotice.SetActive(Singleton<MissionCenter>.Instance.IsNewMissionInCategory("xpt"));
		}
		// An empty category shows a hint and stops here, leaving item views as ResetMissionPanel
		// left them.
		if (Singleton<MissionCenter>.Instance.GetMissionsByCategory(CurrentMissionTag).Count <= 0)
		{
			ShowMissionHint();
			missionLoadingUi.HideLoading();
			return;
		}
		List<Mission> missionsByCategory = Singleton<MissionCenter>.Instance.GetMissionsByCategory(CurrentMissionTag);
		for (int i = 0; i < missionsByCategory.Count; i++)
		{
			// With a pool of 1 and 3 missions: i=0 reuses the template, i=1 clones (2>1), and i=2
			// clones (3>2). The pool ends with 3 views.
			if (i + 1 > _missionItems.Count)
			{
				MissionItem missionItem = Instantiate(_missionItems[0], missionItemParent.transform);
				_missionItems.Add(missionItem);
			}
			_missionItems[i].InitMissionItem(missionsByCategory[i], _onShowDetailHandler);
		}
		missionLoadingUi.HideLoading();
	}

	/// <summary>
	/// async void, so failures are caught here. Hiding the loading UI keeps the spinner from
	/// staying on after a failed refresh.
	/// </summary>
	private async void ClickCategoryButtonEvent(string category)
	{
		CurrentMissionTag = category;
		ResetMissionPanel();
		try
		{
			await RefreshMissionView();
		}
		catch (Exception e)
		{
			missionLoadingUi.HideLoading();
			Debug.LogException(e);
		}
	}

	private void ResetMissionPanel()
	{
		hintNoOwl.SetActive(false);
		hintWithOwl.SetActive(false);
		// Only views active in the hierarchy are reset; inactive pooled views are skipped.
		List<MissionItem> list = _missionItems.Where((MissionItem m) => m.gameObject.activeInHierarchy).ToList();
		for (int i = 0; i < list.Count; i++)
		{
			list[i].Reset();
		}
		// SetTagStatus shows the active button for the selected category and the normal button for
		// the others.
		_worldTag.SetTagStatus(CurrentMissionTag == "world");
		_generalTag.SetTagStatus(CurrentMissionTag == "general");
		if (_vipTag != null)
		{
			_vipTag.SetTagStatus(CurrentMissionTag == "xpt");
		}
	}

	private void ShowMissionHint()
	{
		string text = "";
		// xpt uses the hint without the owl; other categories use the owl hint.
		GameObject gameObject = CurrentMissionTag == "xpt" ? hintNoOwl : hintWithOwl;
		hintNoOwl.SetActive(CurrentMissionTag == "xpt");
		hintWithOwl.SetActive(CurrentMissionTag != "xpt");
		if (CurrentMissionTag == "xpt")
		{
			if (Singleton<MissionCenter>.Instance.subscribed)
			{
					// Subscribed and still subscribing gives HomeworkDone. Subscribed but no
					// longer subscribing gives the expired text. The else branch covers users who
					// were never subscribed.
					text = Singleton<MissionCenter>.Instance.subscribing ? ScriptLocalization.Get("Mission/Hint/HomeworkDone") : ScriptLocalization.Get("Mission/Hint/PurchaseExpiredAndroid");
			}
			else
			{
				text = ScriptLocalization.Get("Mission/Hint/NoPurchasedAndroid");
			}

			// Replaces the subscription text when other courses still hold xpt missions and not
			// all missions are done.
			if (Singleton<MissionCenter>.Instance.courses_with_xpt_mission.Count > 0 && !Singleton<MissionCenter>.Instance.missions_all_done)
			{
				StringBuilder stringBuilder = new StringBuilder();
				for (int i = 0; i < Singleton<MissionCenter>.Instance.courses_with_xpt_mission.Count; i++)
				{
					stringBuilder.Append(Singleton<MissionCenter>.Instance.courses_with_xpt_mission[i]);
					if (i < Singleton<MissionCenter>.Instance.courses_with_xpt_mission.Count - 1)
					{
						stringBuilder.Append(",");
					}
				}
				// The course names are joined with commas, for example A and B become "A,B", and
				// inserted into the localized format string.
				text = string.Format(ScriptLocalization.Get("Mission/Hint/SwitchCourseToGetMission"), stringBuilder);
			}
		}
		else
		{
			text = ScriptLocalization.Get("Mission/Hint/NoMissions");
		}
		// Writes into the first TMP_Text found under the chosen hint object.
		gameObject.GetComponentInChildren<TMP_Text>().text = text;
		var tmp_TextLink = gameObject.GetComponentInChildren<TMP_TextLink>();
		if (tmp_TextLink == null)
			return;
			
		// Clearing first keeps repeated hints from stacking OpenURL handlers. The clicked anchor's
		// link value is passed to Application.OpenURL.
		tmp_TextLink.onAnchorClick
			.RemoveAllListeners();
		tmp_TextLink.onAnchorClick
			.AddListener(Application.OpenURL);
	}

	/// <summary>
	/// Runs a back command on the map, refreshes the list and hides every UserInfo. It then shows a
	/// loading modal for test missions or a start message for others.
	/// </summary>
	private void OnMissionStart(Mission mission)
	{
		Singleton<MapMenu>.Instance.BackCommandCurrentInvoke();
		RefreshMissionView();
		Array.ForEach(FindObjectsOfType<UserInfo>(), delegate(UserInfo p)
		{
			p.HideInfo();
		});
		if (mission.IsTestMission())
		{
			Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes, "", ModalFactory.HasProgress.No, 1f);
			return;
		}
		Singleton<ModalFactory>.Instance.ShowMessage(ScriptLocalization.Get("Mission/Tip/LetsFighting"), TextAlignmentOptions.Center);
	}

	private void OnMissionQuit(Mission mission)
	{
		ResetMissionPanel();
		RefreshMissionView();
	}

	private void OnMissionComplete(Mission mission)
	{
		ResetMissionPanel();
		RefreshMissionView();
		Singleton<MapManager>.Instance.RefreshMap();
		RefreshContentChoose();
	}

	private void OnMissionGetReward(Mission mission)
	{
		// An empty not-open message means the reward is available. Remaining rewards then decide
		// between the reward tip and the no-reward tip.
		if (string.IsNullOrEmpty(mission.Reward().GetNotOpenMessage))
		{
			if (mission.remain_rewards > 0)
			{
				Singleton<ModalFactory>.Instance.ShowRewardTip(mission.Reward(), ScriptLocalization.Get("Mission/Action/GetReward"), null, null, TextAlignmentOptions.Center);
			}
			else
			{
				Singleton<ModalFactory>.Instance.ShowTip(ScriptLocalization.Get("Mission/Hint/NoRemainReward"), null, null, TextAlignmentOptions.TopLeft);
			}
		}
		else
		{
			Singleton<ModalFactory>.Instance.ShowTip(mission.Reward().GetNotOpenMessage, null, null, TextAlignmentOptions.TopLeft);
		}
		ResetMissionPanel();
		RefreshMissionView();
		RefreshContentChoose();
	}

	/// <summary>
	/// Builds a new ContentChooseController on each call and awaits its content choice.
	/// </summary>
	private static async void RefreshContentChoose()
	{
		ContentChooseController contentChooseController = new ContentChooseController();
		await contentChooseController.NewContentChoose();
	}

	public delegate void OnShowDetailHandler(Mission mission);
}

/// <summary>
/// Holds one category tab as a pair of buttons, with only one shown at a time. Only btnNormal gets
/// the click listener. imgNotice is toggled by new-mission checks.
/// </summary>
public class MissionTag : MonoBehaviour
{
	public Button btnActive;

	public Button btnNormal;

	public GameObject imgNotice;

	public void SetTagStatus(bool isActive)
	{
		btnActive.gameObject.SetActive(isActive);
		btnNormal.gameObject.SetActive(!isActive);
	}
}
public class PropImageData
{
	public string ImagePath { get; set; }

	public bool IsFragment { get; set; }
}
