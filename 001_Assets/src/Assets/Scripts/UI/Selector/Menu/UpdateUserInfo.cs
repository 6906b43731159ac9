/*
 * Builds a paged form for the profile fields the server reports as missing, and submits it. In
 * Start, InitData picks field templates and keys. InitDataPanel then clones a template for each
 * missing key into pages under pageGroup, adding a page when quota runs out, and Start counts the
 * pages and shows the first. Submitting validates every field and sends the grouped user,
 * supervisor and school values. It then signs in again and loads HexagonMap, while server
 * validation errors go back to the matching fields by key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valderix.Exceptions;
using UnityEngine;

public class UpdateUserInfo : MonoBehaviour
{
    /// <summary>
    /// Keys matched against the server's missing-data dictionary, each field's infoKey and the keys
    /// of server error responses.
    /// </summary>
    private const string InfoKeyRealName = "realname";
    private const string InfoKeyNickName = "nickname";
    private const string InfoKeyEmail = "email";
    private const string InfoKeyCellPhone = "cellphone";
    private const string InfoKeyCountry = "country";
    private const string InfoKeyGrade = "grade";
    private const string InfoKeySupervisorName = "supervisor_name";
    private const string InfoKeySupervisorEmail = "supervisor_email";
    private const string InfoKeySupervisorPhone = "supervisor_phone";
    private const string InfoKeySchool = "school";

    /// <summary>
    /// Quota a field uses on a page; see GetDataCost.
    /// </summary>
    private const int GeneralCost = 1;
    private const int SearchBarCost = 2;

    /// <summary>
    /// Groupings used to build the request; a group none of whose keys has a field is sent as null.
    /// </summary>
    private static readonly List<string> UserFields =
        new List<string>{InfoKeyRealName, InfoKeyNickName, InfoKeyEmail, InfoKeyCellPhone, InfoKeyCountry, InfoKeyGrade};

    private static readonly List<string> SupervisorFields =
        new List<string>{InfoKeySupervisorName, InfoKeySupervisorEmail, InfoKeySupervisorPhone};

    private static readonly List<string> SchoolFields =
        new List<string>{InfoKeySchool};

    /// <summary>
    /// These lists choose which template each key is cloned from; a key in none of them never gets
    /// a field.
    /// </summary>
    private static readonly List<string> TextFieldList =
        new List<string>
        {
            InfoKeyRealName,
            InfoKeyNickName,
            InfoKeyEmail,
            InfoKeyCellPhone,
            InfoKeySupervisorName,
            InfoKeySupervisorEmail,
            InfoKeySupervisorPhone
        };

    private static readonly List<string> DropDownTableList = new List<string> {InfoKeyCountry, InfoKeyGrade};
    private static readonly List<string> SearchBarList = new List<string> {InfoKeySchool};
    
    [SerializeField]
    private CommonButton nextPageBtnGroup;

    [SerializeField]
    private CommonButton submitBtnGroup;

    [SerializeField]
    private GameObject textField;
    [SerializeField]
    private GameObject dropDownTable;
    [SerializeField]
    private GameObject searchBar;

    [SerializeField]
    private GameObject pageGroup;
    [SerializeField]
    private GameObject page;

    /// <summary>
    /// The page being filled while InitDataPanel runs; Start then resets it to 1, and it becomes
    /// the page shown.
    /// </summary>
    private int _currentPage = 1;
    private User _user;

    private int _totalPage;
    /// <summary>
    /// Maps each template to its key list; InitDataPanel reads entries by position, and GetDataCost
    /// prices them by that position.
    /// </summary>
    private readonly Dictionary<GameObject, List<string>> _userInfoObject = new Dictionary<GameObject, List<string>>();

    private void Start()
    {
        InitData();
        InitDataPanel();//建構畫面
        // Counted only after InitDataPanel, since building may add pages.
        _totalPage = pageGroup.transform.childCount;
        _currentPage = 1;
        InitActionBtn();
        AddListener();
        SwitchPage(_currentPage);
    }

    private void SwitchPage(int pageNumber)
    {
        // Out-of-range numbers are ignored, so going back from page 1 does nothing.
        if (pageNumber <= 0 || pageNumber > _totalPage)
        {
            return;
        }

        //關掉所有子物件
        var allPage = pageGroup.GetAllChild();
        for (var i = 0; i < allPage.Count; i++)
        {
            allPage[i].SetActive(i == pageNumber - 1);
        }

        _currentPage = pageNumber;

        // Next shows on every page but the last, and submit only on the last; with one page only
        // submit appears.
        nextPageBtnGroup.gameObject.SetActive(!(_currentPage == _totalPage));
        submitBtnGroup.gameObject.SetActive((_currentPage == _totalPage));
    }

    private void InitData()
    {
        //如果不是設定過個人資料才執行
        gameObject.SetActive(PreferenceManager.IsUserInfoEmpty);
        _user = Singleton<UserManager>.Instance.currentUser;

        //puts data in wrapper
        _userInfoObject.Add(textField, TextFieldList);
        _userInfoObject.Add(dropDownTable, DropDownTableList);
        _userInfoObject.Add(searchBar, SearchBarList);
    }

    private void AddListener(){
        nextPageBtnGroup.AddClick(() =>
            {
                SwitchPage(_currentPage + 1);
            });

        submitBtnGroup.AddClick(SubmitUserInfo);
        
        var pages = pageGroup.GetComponentsInChildren<UserInfoPage>();
        // Pages without a back button are skipped.
        foreach (var page in pages)
        {
            if (page.backBtn == null) continue;
            page.backBtn.onClick.AddListener(() =>
            {
                SwitchPage(_currentPage - 1);
            });
        }
    }

    private void InitActionBtn()
    {
        nextPageBtnGroup.gameObject.SetActive(true);
        submitBtnGroup.gameObject.SetActive(true);
        // The net result is next for more than one page and submit for a single page; SwitchPage
        // sets both again afterwards.
        nextPageBtnGroup.gameObject.SetActive((_totalPage > 1));
        submitBtnGroup.gameObject.SetActive((_totalPage <= 1));
    }

    private void InitDataPanel()
    {
        for (var i = 0; i < _userInfoObject.Count ; i++)
        {
            foreach (var key in _userInfoObject.ElementAt(i).Value)
            {
                //如果有此欄位的紀錄
                if (!_user.user_missing_data.ContainsKey(key)) continue;
                
                // A field goes on the current page if its remaining quota covers the cost;
                // otherwise a clone of the page template, named with the new page number, becomes
                // current. Example: a page with quota 1 left takes a text field (cost 1) but not a
                // search bar (cost 2), which starts a new page.
                var tempPage = pageGroup.transform.GetChild(_currentPage - 1).GetComponent<UserInfoPage>();
                if (tempPage.pageTotalQuota < GetDataCost(i))
                {
                    _currentPage++;
                    var tempPageObj = Instantiate(page);
                    tempPageObj.name = page.name + _currentPage.ToString();
                    tempPageObj.SetParent(pageGroup);
                    tempPageObj.SetActive(true);
                    tempPage = pageGroup.transform.GetChild(_currentPage - 1).GetComponent<UserInfoPage>();
                }

                var dataObj = Instantiate(_userInfoObject.ElementAt(i).Key);
                dataObj.name = _userInfoObject.ElementAt(i).Key.name;
                dataObj.SetParent(tempPage.dataParent);

                var data = dataObj.GetComponent<UserInfoData>();
                data.infoKey = key;
                dataObj.SetActive(true);
                // A null value leaves infoContent unset; a value that is not a List<object> sets
                // it to null through the as cast.
                if (_user.user_missing_data[key] != null)
                {
                    data.infoContent = _user.user_missing_data[key] as List<object>;
                }
                // Subtracted from the page actually used, which may be the one just created.
                tempPage.pageTotalQuota -= GetDataCost(i);
            }
        }
    }

    /// <summary>
    /// Positions 0 and 1 cost GeneralCost (1), position 2 costs SearchBarCost (2), and any other
    /// position costs 0.
    /// </summary>
    private static int GetDataCost(int index)
    {
        var tempCostValue = 0;
        switch (index)
        {
            case 0:
            case 1:
                tempCostValue = GeneralCost;
                break;
            case 2:
                tempCostValue = SearchBarCost;
                break;
        }

        return tempCostValue;
    }

    private async void SubmitUserInfo()
    {
        // Every field is validated first; any null or empty result stops submission before
        // anything is sent.
        if (ValidateAllUserInput().Any(string.IsNullOrEmpty))
        {
            return;
        }

        var basicInfoParams = GetBasicInfoParameters();

        Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes, "", ModalFactory.HasProgress.No, 1);
        // The steps run in order, and the first failure skips the rest, so IsUserInfoEmpty is
        // cleared only after the update and automatic sign-in succeed.
        try
        {
            await CheckEmailExist();
            await Singleton<UserInfoManager>.Instance.UpdateUserInfo(basicInfoParams);
            await Singleton<AccountProviderManager>.Instance.AutoSignIn();
            PreferenceManager.IsUserInfoEmpty = false;
            await ScenesController.ToScenes("HexagonMap", false);
        }
        catch (ResponseHasErrorException error)
        {
            HandleServerValidationError(error.ServerResponse.GetJsonData());
            Singleton<ModalFactory>.Instance.HideLoadingModal();
        }
        catch (Exception exception)
        {
            Singleton<ModalFactory>.Instance.HideLoadingModal();
            Debug.LogException(exception);
        }
    }

    private async UniRx.Async.UniTask CheckEmailExist()
    {
        var allUserInput = GetAllUserInput();

        // If several fields carry the email key, the last one found is checked; with none, no
        // check is made.
        UserInfoData userInfoEmail = null;
        foreach (var userInfoData in allUserInput)
        {
            if (userInfoData.infoKey == InfoKeyEmail)
            {
                userInfoEmail = userInfoData;
            }
        }

        if (userInfoEmail != null)
        {
            await userInfoEmail.ValidateEmailExist();
        }
    }

    /// <summary>
    /// Collects the UserInfoData components under each child of pageGroup, in page order.
    /// </summary>
    private List<UserInfoData> GetAllUserInput()
    {
        var inputs = pageGroup.GetAllChild();
        var dataList = new List<UserInfoData>();
        for (var i = 0; i < inputs.Count; i++)
        {
            var userData = inputs[i].GetComponentsInChildren<UserInfoData>();
            dataList.AddRange(userData.ToList());
        }

        return dataList;
    }

    private Dictionary<string, UserInfoData> GetUserInputsByInfoKeys(List<string> infoKeys)
    {
        var allUserInputs = GetAllUserInput();
        // Each key maps to its first matching field or to null; a duplicate key in infoKeys makes
        // ToDictionary throw.
        return infoKeys.ToDictionary(
            infoKey => infoKey,
            infoKey => allUserInputs.FirstOrDefault(userInput => userInput.infoKey == infoKey));
    }

    private APIUsers.BasicInfoParameters GetBasicInfoParameters()
    {
        var userInfoData = GetUserInputsByInfoKeys(UserFields);
        var supervisorData = GetUserInputsByInfoKeys(SupervisorFields);
        var schoolData = GetUserInputsByInfoKeys(SchoolFields);
        var userParameters = GetUserParameters(userInfoData);
        var supervisorParameters = GetSupervisorParameters(supervisorData);
        var schoolParameters = GetSchoolParameters(schoolData);

        return APIUsers.BasicInfoParameters.Create(userParameters, schoolParameters, supervisorParameters);
    }

    private APIUsers.BasicInfoParameters.UserParameters GetUserParameters(
        Dictionary<string, UserInfoData> userInfoData)
    {
        // Returns null when none of the keys has a field; otherwise each missing field passes
        // null.
        if (userInfoData.Values.All(info => info == null)) return null;
        
        return APIUsers.BasicInfoParameters.UserParameters.Create(
            userInfoData[InfoKeyRealName]?.ValidateUserInput(),
            userInfoData[InfoKeyNickName]?.ValidateUserInput(),
            userInfoData[InfoKeyEmail]?.ValidateUserInput(),
            userInfoData[InfoKeyCellPhone]?.ValidateUserInput(),
            userInfoData[InfoKeyCountry]?.ValidateUserInput(),
            userInfoData[InfoKeyGrade]?.ValidateUserInput());
    }

    private APIUsers.BasicInfoParameters.SupervisorParameters GetSupervisorParameters(
        Dictionary<string, UserInfoData> supervisorData)
    {
        if (supervisorData.Values.All(info => info == null)) return null;

        return APIUsers.BasicInfoParameters.SupervisorParameters.Create(
            supervisorData[InfoKeySupervisorName]?.ValidateUserInput(),
            supervisorData[InfoKeySupervisorEmail]?.ValidateUserInput(),
            supervisorData[InfoKeySupervisorPhone]?.ValidateUserInput());
    }

    private APIUsers.BasicInfoParameters.SchoolParameters GetSchoolParameters(
        Dictionary<string, UserInfoData> schoolData)
    {
        if (schoolData.Values.All(info => info == null)) return null;
        var schoolName = schoolData[InfoKeySchool].ValidateUserInput();
        // A validated school name found in UserInfoManager.schoolId is sent by its id; any other
        // name is sent as a custom name.
        if (!Singleton<UserInfoManager>.Instance.schoolId.ContainsKey(schoolName))
        {
            return APIUsers.BasicInfoParameters.SchoolParameters.WithCustomSchoolName(schoolName);
        }

        return APIUsers.BasicInfoParameters.SchoolParameters.WithSchoolId(
            Singleton<UserInfoManager>.Instance.schoolId[schoolName]);
    }

    private List<string> ValidateAllUserInput()
    {
        var allUserInputList = GetAllUserInput();
        return allUserInputList.Select(userInput => userInput.ValidateUserInput()).ToList();
    }

    private void HandleServerValidationError(Dictionary<string, object> responseErrorData)
    {
        var errorInfoKeys = responseErrorData.Keys.ToList();
        var userInputs = GetUserInputsByInfoKeys(errorInfoKeys);

        foreach (var userInput in userInputs)
        {
            // Error keys with no matching field are skipped, as are empty message lists; only the
            // first message of each list is shown on the field.
            if (userInput.Value == null) continue;

            var errorMessageList = (List<object>)responseErrorData[userInput.Key];

            if (errorMessageList.Count == 0) continue;

            var errorMessage = errorMessageList[0].ToString();

            userInput.Value.SetUserInputError(errorMessage);
        }
    }
}
