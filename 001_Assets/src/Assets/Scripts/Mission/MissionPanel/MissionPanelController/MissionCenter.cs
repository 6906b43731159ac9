/*
 * Holds the mission list and subscription flags and drives the mission panel. RefreshMissionList
 * posts a request, and ParseMissionList clears and rebuilds the list before notifying registered
 * listeners. Pause and finish actions go through SendMissionAction, which refreshes the list
 * afterwards. The current mission is the first one whose IsCurrentMission is true, and the query
 * methods derive their answers from it. OpenMissionPanel switches screens, waits for the panel
 * object and caches its controller for later detail-panel jumps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx.Async;
using TMPro;
using UnityEngine;

public class MissionCenter : Singleton<MissionCenter>
{
    public delegate void OnMissionUpdated();
    private event OnMissionUpdated OnMissionUpdatedHandler;
    /// <summary>
    /// Course ids stored as strings, cleared and rebuilt from the server reply on each refresh.
    /// </summary>
    public List<string> courses_with_xpt_mission = new List<string>();

    public bool subscribed { get; set; }

    public bool subscribing { get; set; }

    public bool missions_all_done { get; set; }

    private readonly List<Mission> _missions = new List<Mission>();
    /// <summary>
    /// Found by OpenMissionPanel and reused afterwards; stays null until the panel has been opened
    /// once.
    /// </summary>
    private MissionPanel _missionController;

    public void AddOnMissionUpdatedCallback(OnMissionUpdated callback)
    {
        OnMissionUpdatedHandler += callback;
    }

    public void RemoveOnMissionUpdatedCallback(OnMissionUpdated callback)
    {
        OnMissionUpdatedHandler -= callback;
    }

    public bool HasNewMission { get; set; }

    public bool HasOnGoingMission()
    {
        return _missions.Any(m => m.IsCurrentMission());
    }

    /// <summary>
    /// Check for those on going mission that are not complete.
    /// </summary>
    /// <returns>Return a truth value of whether on going mission is incomplete.</returns>
    public bool HasOnGoingUnfinishedMission()
    {
        return _missions.Any(m => m.IsCurrentMission() && !m.IsFinish());
    }

    public bool IsInQuizMode()
    {
        return (CurrentMission() != null) && CurrentMission().IsTestMission();
    }

    public bool IsCurrentMissionFinished()
    {
        return (CurrentMission() != null) && CurrentMission().IsFinish();
    }

    public bool IsNewMissionInCategory(string category)
    {
        return GetMissionsByCategory(category).Any(m => m.status == Mission.Status.is_new);
    }

    public Mission CurrentMission()
    {
        return _missions.FirstOrDefault(m => m.IsCurrentMission());
    }

    public string CurrentMissionMode()
    {
        if (CurrentMission() == null) return Mission.ModeDefault;
        return CurrentMission().mission_answer_mode;
    }

    public List<Mission> GetMissionsByCategory(string category)
    {
        // Missions of the category sorted by the numeric value of their status; OrderBy is stable,
        // so equal statuses keep server order.
        return _missions.Where(m => m.category == category).OrderBy(m => (int)m.status).ToList();
    }

    public async UniTask RefreshMissionList()
    {
        ValderixRequest req = APIMissions.MissionList();
        ServerResponse response =
            await Singleton<RequestManager>.Instance.DoQueryAsync(req, BestHTTP.HTTPMethods.Post);

        ParseMissionList(response.GetJsonData());
    }

    /// <summary>
    /// Shows the loading modal and returns the raw response; unlike SendMissionAction it neither
    /// hides the modal nor refreshes the list.
    /// </summary>
    public async UniTask<ServerResponse> StartMission(int missionId)
    {
        Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes, string.Empty);
        ValderixRequest req = APIMissions.StartMission(missionId);
        return await Singleton<RequestManager>.Instance.DoQueryAsync(req, BestHTTP.HTTPMethods.Post);
    }

    public async UniTask PauseMission(int missionId)
    {
        await SendMissionAction(APIMissions.PauseMission(missionId));
    }

    public async UniTask FinishMission(int missionId)
    {
        await SendMissionAction(APIMissions.CompleteMission(missionId));
    }

    public async UniTask PauseCurrentMission()
    {
        var mission = CurrentMission();
        if (mission == null) return;

        await PauseMission(mission.id);
    }

    /// <summary>
    /// Clears the new-mission flag only after the request succeeds; any failure is swallowed and
    /// leaves the flag as it was.
    /// </summary>
    public async UniTask UpdateCheckMissionTimestamp()
    {
        ValderixRequest req = APIMissions.UpdateCheckTime();
        try
        {
            await Singleton<RequestManager>.Instance.DoQueryAsync(req, BestHTTP.HTTPMethods.Post);
            AllMissionShown();
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    /// Being async void, this cannot be awaited and its exceptions are not returned to the caller.
    /// It opens the panel only when a current mission exists, is finished and no tutorial is
    /// running, then shows that mission's detail if the controller was found.
    /// </summary>
    public async void AutoPopOutMissionComplete()
    {
        if (CurrentMission() == null) return;
        if (!CurrentMission().IsFinish()) return;
        if (Singleton<TutorialManager>.Instance.IsDoingTutorial()) return;

        await OpenMissionPanel();

        if (_missionController == null) return;
        _missionController.SwitchOnDetailPanel(CurrentMission());
    }

    public async UniTask OpenMissionPanel()
    {
        // When the course hides the mission button, a localized tip is shown instead and the
        // controller is not touched.
        if (Singleton<CourseManager>.Instance.CurrentCourse.IsShowMissionButton)
        {
            await UpdateCheckMissionTimestamp();
            Singleton<ScenesController>.Instance.SwitchScreen("HexagonMap", "MissionPanel", false);

            // The screen object may not exist right after switching, so this polls once per second
            // until it appears; once the controller is cached, later opens skip the loop.
            while (_missionController == null)
            {
                GameObject missionPanel=Singleton<ScenesController>.Instance.GetScreenGameObject("MissionPanel");
                if (missionPanel == null)
                {
                    await UniTask.Delay(TimeSpan.FromSeconds(1));
                    continue;
                }
                _missionController = missionPanel.GetComponent<MissionPanel>();
            }

            await _missionController.RefreshMissionData();
        }
        else
        {
            Singleton<ModalFactory>.Instance.ShowTip(
                I2.Loc.ScriptLocalization.Get("Course/FunctionNotAvailable"),
                null,
                null,
                TextAlignmentOptions.Midline | TextAlignmentOptions.Left);
        }
    }

    public async UniTask OpenMissionPanelWithCompletePopCheck()
    {
        await OpenMissionPanel();
        var mission = CurrentMission();
        if (mission != null && mission.IsFinish() && _missionController != null)
        {
            _missionController.SwitchOnDetailPanel(mission);
        }
    }

    /// <summary>
    /// The loading modal is hidden in finally, so it goes away even when the request or the refresh
    /// throws.
    /// </summary>
    private async UniTask SendMissionAction(ValderixRequest req)
    {
        Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes, string.Empty);
        try
        {
            await Singleton<RequestManager>.Instance.DoQueryAsync(req, BestHTTP.HTTPMethods.Post);
            await RefreshMissionList();
        }
        finally
        {
            Singleton<ModalFactory>.Instance.HideLoadingModal();
        }
    }

    public void AllMissionShown()
    {
        HasNewMission = false;
        Singleton<MapMenu>.Instance.CheckHasNewMission();
    }

    private void ParseMissionList(Dictionary<string, dynamic> jsonData)
    {
        _missions.Clear();
        courses_with_xpt_mission.Clear();

        // These three keys must be present; the optional lists below are checked with ContainsKey
        // first.
        subscribed = Convert.ToBoolean(jsonData["subscribed"]);
        subscribing = Convert.ToBoolean(jsonData["subscribing"]);
        missions_all_done = Convert.ToBoolean(jsonData["missions_all_done"]);

        if (jsonData.ContainsKey("courses_with_xpt_mission"))
            foreach (dynamic with_xpt_mission_id in (List<dynamic>)jsonData["courses_with_xpt_mission"])
                courses_with_xpt_mission.Add(with_xpt_mission_id.ToString());

        if (jsonData.ContainsKey("missions"))
        {
            var missions = new List<Mission>();
           foreach (dynamic lst in (List<dynamic>)jsonData["missions"])
                missions.Add(new Mission(lst));
           // Only missions with progress of zero or more are kept; for example, one with progress
           // -1 is dropped.
           _missions.AddRange(missions.Where(mission => mission.progress >= 0f).ToList() );
        }

        // Listeners are notified even when the reply carries no missions.
        EmitOnMissionUpdated();
    }

    private void EmitOnMissionUpdated()
    {
        OnMissionUpdatedHandler?.Invoke();
    }
}
