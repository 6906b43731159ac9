/*
 * Shows the current player's own profile: stats, a six-axis ability polygon, joined classes, and
 * free respawn. On slide-in, the base loads the profile; this class then scrolls to the top and
 * fetches joined groups, and the last group fills the class and leader labels. RefreshGcProfile
 * ignores any user given to SetUser and reads the current user and game character from
 * UserManager. It also fetches a fresh copy of that user for the rank labels. Respawn asks for
 * confirmation, calls the server, and reloads the map scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UniRx.Async;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Valderix.AnalyticsEvents;
using Valderix.Exceptions;

public class UserInfoPanel : UserInfoPanelBasic
{
    #region CONST

    private const int AttackKey = 0;
    private const int HonorKey = 1;
    private const int WealthKey = 2;
    private const int RecoveryKey = 3;
    private const int LifeKey = 4;
    private const int EnergyKey = 5;

    /// <summary>
    /// These set the polygon scale used by ConvertAbilityValue: an ability maps to (value +
    /// AbilityBase) / AbilityMax.
    /// </summary>
    private const int AbilityBase = 20;
    private const int AbilityMax = 50;

    #endregion

    public List<Group> listGroup = new List<Group>();
    public List<Transform> respawnObj = new List<Transform>();
    public Button btnJoinClass, btnShowClasses, btnRespawn;
    public Text txtClassName, txtLeaderName;
    public UIPolygon uiPolygon;
    public ScrollRect panel;
    public JoinClassPanel joinClassPanel;
    public ClassesPanel classesPanel;

    /// <summary>
    /// Listeners are attached before init here, the reverse of the order in
    /// OtherUserInfoPanel.Awake.
    /// </summary>
    private void Awake()
    {
        AddListeners();
        init();
    }

    protected override async UniTask BeforePanelSlidedIn()
    {
        await base.BeforePanelSlidedIn();
        panel.MoveToTop();
        // Runs after the base has loaded the profile and hidden its loading modal.
        await GetClassesFromServer();
    }

    protected override async void RefreshGcProfile()
    {
        _user = Singleton<UserManager>.Instance.currentUser;
        _gc = Singleton<UserManager>.Instance.CurrentGc();
        // The fresh user is fetched after _gc is set. Its ranks overwrite the ones UpdateValues
        // writes from the cached game character.
        var newestUser = await Singleton<UserManager>.Instance.GetUserByGcId(_gc.id);

        UpdateValues();
        // This relies on UpdateValues having just assigned character.
        SetPolygonValue(character);
        txtLandsRank.text = newestUser.Gc().GetHexagonRank();
        txtSolvedRank.text = newestUser.Gc().GetQuestionRank();
    }

    public override void TogglePanel()
    {
        // Toggle requests are ignored while a slide animation is running.
        if (IsSliding) return;

        if (IsPanelHidden)
        {
            // Respawn controls are re-evaluated from the course config each time the panel opens.
            CheckRespawnStatus();
            PanelSlideIn();
            OnMapBackReceiver();
        }
        else
        {
            PanelSlideOut();
        }
    }

    public async UniTask GetClassesFromServer()
    {
        var request = APIGameCharacter.GetJoinedGroups();
        // The response's list data is expected to hold one dictionary per joined group.
        var response = await Singleton<RequestManager>.Instance.DoQueryAsync(request, BestHTTP.HTTPMethods.Post);
        ParseResult(response.GetListJsonData());
        Singleton<ModalFactory>.Instance.HideLoadingModal();
    }

    private void AddListeners()
    {
        if (btnJoinClass != null)
        {
            btnJoinClass.onClick.AddListener(() =>
            {
                Singleton<AnalyticsManager>.Instance.Log(UserInfoEvents.ClickJoinClass());

                if (Singleton<CourseManager>.Instance.CurrentCourse.IsShowMyClasses)
                    joinClassPanel.ShowPanel();
                else
                    Singleton<ModalFactory>.Instance.ShowTip(ScriptLocalization.Get("Course/FunctionNotAvailable"),
                        null, null, TextAlignmentOptions.TopLeft);
            });
        }

        if (btnShowClasses != null)
        {
            btnShowClasses.onClick.AddListener(() =>
            {
                if (Singleton<CourseManager>.Instance.CurrentCourse.IsShowMyClasses)
                {
                    classesPanel.TogglePanel();
                    Singleton<MapMenu>.Instance.HideBtnBack();
                }
                else
                {
                    Singleton<ModalFactory>.Instance.ShowTip(ScriptLocalization.Get("Course/FunctionNotAvailable"),
                        null, null, TextAlignmentOptions.TopLeft);
                }
            });
        }

        if (btnRespawn != null)
        {
            btnRespawn.onClick.AddListener(() =>
            {
                Singleton<AnalyticsManager>.Instance.Log(HexagonMapEvents.ClickRespawn());
                ConfirmRespawn();
            });
        }
    }

    private void CheckRespawnStatus()
    {
        var isEnable = Singleton<CourseManager>.Instance.CurrentCourse.parameter.Config.IsEnableFreeRespawn;
        for (var i = 0; i < respawnObj.Count(); i++)
        {
            respawnObj[i].gameObject.SetActive(isEnable);
        }
    }

    private void ParseResult(IEnumerable<object> result)
    {
        listGroup.Clear();
        // A missing "name" key throws, while "leaders_name" is optional and only its first entry
        // is kept. An empty result leaves both labels empty and passes an empty list to
        // classesPanel.
        foreach (Dictionary<string, object> gameObj in result)
        {
            var listLeaderName = new List<object>();
            if (gameObj.ContainsKey("leaders_name"))
            {
                listLeaderName = (List<object>)gameObj["leaders_name"];
            }

            var leaderNameStr = listLeaderName.Count > 0
                ? listLeaderName[0].ToString()
                : "";
            var group = new Group
            {
                name = gameObj["name"].ToString(),
                leadersName = leaderNameStr
            };
            listGroup.Add(group);
        }

        // The last group in the server's order is the one shown as current.
        var currentGroup = listGroup.LastOrDefault();
        txtClassName.text = currentGroup == null ? "" : currentGroup.name;
        txtLeaderName.text = currentGroup == null ? "" : currentGroup.leadersName;
        classesPanel.SetClasses(listGroup);
    }

    private void SetPolygonValue(Character c)
    {
        // Vertex order is attack, honor, wealth, recovery, life, energy. The polygon needs at
        // least six distances, and each ability key must exist or the lookup throws.
        uiPolygon.VerticesDistances[0] = ConvertAbilityValue(c.abilities["attack"]);
        uiPolygon.VerticesDistances[1] = ConvertAbilityValue(c.abilities["honor"]);
        uiPolygon.VerticesDistances[2] = ConvertAbilityValue(c.abilities["wealth"]);
        uiPolygon.VerticesDistances[3] = ConvertAbilityValue(c.abilities["recovery"]);
        uiPolygon.VerticesDistances[4] = ConvertAbilityValue(c.abilities["life"]);
        uiPolygon.VerticesDistances[5] = ConvertAbilityValue(c.abilities["energy"]);
    }

    static void ConfirmRespawn() => Singleton<ModalFactory>.Instance.ShowConfirm(
        Modal.ConfirmType.YesNo,
        ScriptLocalization.Get("Map/Tips/RespawnConfirm"),
        Respawn
    );

    static async void Respawn()
    {
        // On success, the scene reload follows and this method does not hide the loading modal.
        Singleton<ModalFactory>.Instance.ShowLoadingModal(
            ModalFactory.HasBackground.Yes,
            ScriptLocalization.Get("Map/Tips/Respawn")
        );
        try
        {
            await Singleton<UserManager>.Instance.FreeRespawn();
            await Singleton<MapSceneManager>.Instance.ReloadScene();
        }
        catch (ResponseHasErrorException e)
        {
            // The first element of the error response's list data is read as a list of messages.
            // Its first entry is shown, or the localized Respawned text if that list is empty.
            // Other exception types are not caught here.
            var errData = (List<object>)e.ServerResponse.GetListJsonData()[0];
            var errMsg = errData.Count > 0 ? errData[0].ToString() : ScriptLocalization.Get("Map/Tips/Respawned");
            Singleton<ModalFactory>.Instance.ShowTip(
                errMsg,
                null, null,
                TextAlignmentOptions.TopLeft
            );
            Singleton<ModalFactory>.Instance.HideLoadingModal();
        }
    }

    /// <summary>
    /// For example, 0 gives 20 / 50 = 0.4, 30 gives 1.0, and -20 gives 0. Values above 30 exceed 1.
    /// </summary>
    static float ConvertAbilityValue(int value)
    {
        return (value + AbilityBase) / (float)AbilityMax;
    }
}
