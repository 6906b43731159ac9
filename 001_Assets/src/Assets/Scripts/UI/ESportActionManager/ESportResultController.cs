/*
 * Shows the contest result screen: a horn-and-ribbon intro animation, then the player's own rank,
 * name and score, with an optional leaderboard page and an optional message page. ShowResultPanel
 * fills the screen from a result dictionary. When show_rankings is true, it awaits
 * ProcessOthersRanking, which fetches the leaderboard by GET, parses it into name/score pairs in
 * _rankingData, and lays out the top-three slots plus a scrolling list for the rest.
 * _isShowOtherRank and _isShowMessage choose which pages and buttons appear; the Next, Back and OK
 * handlers wired in Start then move between the pages or close the screen. ResetESportPanel hides
 * everything and restores the intro images' alpha so the animation can replay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using UniRx.Async;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Serialization;

/// <summary>
/// 處理電競結算畫面
/// </summary>
public class ESportResultController : MonoBehaviour
{
    #region Const Define
    /// <summary>
    /// Count of leading entries that go into the top-three slots; later entries go to the scrolling
    /// list, numbered from 4.
    /// </summary>
    private const int MaxImportantRank = 3;
    #endregion Const Define
    
    #region Unity Inspector Editor Field
    [SerializeField] private GameObject resultPanel;
    [SerializeField] private GameObject resultAnimationHorn;
    [SerializeField] private GameObject resultAnimationRibbon;
    [SerializeField] private GameObject okBtnParent;
    [SerializeField] private GameObject nextBtnParent;
    [SerializeField] private GameObject backBtnParent;
    [SerializeField] private GameObject rankingPanel;
    [SerializeField] private GameObject messagePanel;
    [SerializeField] private GameObject otherRankGroup;
    
    /// <summary>
    /// Scroll content that hosts the otherRankList rows; cloned rows are parented to it and it is
    /// re-laid out after each fill.
    /// </summary>
    [FormerlySerializedAs("scrollCaculator")] [SerializeField] private ScrollerContentCaculator scrollCalculator;
    [SerializeField] private List<GameObject> fadeOutList;
    [FormerlySerializedAs("ImageParentList")] [SerializeField] private List<GameObject> imageParentList;
    /// <summary>
    /// Slots for the first entries of _rankingData, in order; each needs children named "TeamName"
    /// and "Score" carrying Text components.
    /// </summary>
    [SerializeField] private List<GameObject> topThreeRank;
    /// <summary>
    /// Row pool for entries past the top three; element 0 is the template cloned when more rows are
    /// needed. Surplus rows are destroyed only down to the entry count, which is at least 1 here,
    /// so the template survives.
    /// </summary>
    [SerializeField] private List<GameObject> otherRankList;
    
    [SerializeField] private Text ownRank;
    [SerializeField] private Text ownName;
    [SerializeField] private Text ownScore;
    /// <summary> Message Text </summary>
    [SerializeField] private Text message;
    #endregion Unity Inspector Editor Field

    private bool _isShowOtherRank;
    private bool _isShowMessage;
    /// <summary>
    /// Each inner list is [name, score] from one leaderboard item, kept in server order.
    /// </summary>
    private readonly List<List<string>> _rankingData = new List<List<string>>();

    /// <summary> 為OkBtn NextBtn BackBtn添加委派事件 </summary>
    private void Start()
    {
        // OK closes both pages and hides the whole result screen through the no-data path of
        // ShowResultPanel.
        foreach (var btn in okBtnParent.GetComponentsInChildren<Button>())
        {
            btn.onClick.AddListener(() =>
            {
                rankingPanel.SetActive(false);
                messagePanel.SetActive(false);
                ShowResultPanel(false);
            });
        }

        // Next goes from the leaderboard page to the message page and swaps Next for OK.
        foreach (var btn in nextBtnParent.GetComponentsInChildren<Button>())
        {
            btn.onClick.AddListener(() =>
            {
                rankingPanel.SetActive(false);
                nextBtnParent.SetActive(false);
                messagePanel.SetActive(true);
                okBtnParent.SetActive(true);
            });
        }

        // Back undoes Next: leaderboard page and Next return, message page and OK hide.
        foreach (var btn in backBtnParent.GetComponentsInChildren<Button>())
        {
            btn.onClick.AddListener(() =>
            {
                rankingPanel.SetActive(true);
                nextBtnParent.SetActive(true);
                messagePanel.SetActive(false);
                okBtnParent.SetActive(false);
            });
        }
    }
    
    /// <summary> 顯示結算動畫 </summary>
    public async UniTask ShowResultAnimation()
    {
        gameObject.SetActive(true);
        resultAnimationHorn.SetActive(true);
        // The horn bounce is not awaited; the fixed 0.4 s delay staggers the ribbon after it.
        EffectUtil.Instance.ScaleBounce(resultAnimationHorn, 0.8f);
        await UniTask.Delay(TimeSpan.FromSeconds(0.4f));

        resultAnimationRibbon.SetActive(true);
        await EffectUtil.Instance.ScaleBounce(resultAnimationRibbon, 0.2f);
        await UniTask.Delay(TimeSpan.FromSeconds(0.2f));

        // The sequence finishes only after the list fade of 0.8 s completes, so callers can await
        // the whole intro.
        await EffectUtil.Instance.FadeList(fadeOutList, 0.8f, false);
    }
    
    /// <summary> 控制結算介面的顯示 </summary>
    /// <param name="isShowResult"> True => 顯示結算背景, False => 隱藏結算背景 </param>
    /// <param name="resultData"> 結算背景內需更改的數值參數 </param>
    public async void ShowResultPanel(bool isShowResult, Dictionary<string, object> resultData = null)
    {
        // Without data only visibility changes, so texts and button states from the last filled
        // call stay as they were.
        if (resultData == null || resultData.Count <= 0)
        {
            resultPanel.SetActive(isShowResult);
            gameObject.SetActive(isShowResult);
            return;
        }
        
        // The keys rank, score, ref_name, show_rankings and context must all be present, or the
        // lookup throws inside this async void method instead of reaching the caller.
        ownRank.text = resultData["rank"].ToString();
        ownScore.text = resultData["score"].ToString();
        ownName.text = resultData["ref_name"].ToString();

        _isShowOtherRank = Convert.ToBoolean(resultData["show_rankings"]);
        // ProcessOthersRanking logs and swallows fetch failures, so on failure rankingPanel keeps
        // its previous state and the method goes on.
        if(_isShowOtherRank) await ProcessOthersRanking();
        else rankingPanel.SetActive(false);

        _isShowMessage = resultData["context"].ToString() != "";
        message.text = resultData["context"].ToString();

        // Example: rankings on and context "Well done" gives Next and Back but not OK, with the
        // message page hidden until Next. With only one of the two, OK shows and Next and Back
        // stay hidden.
        nextBtnParent.SetActive(_isShowMessage && _isShowOtherRank);
        okBtnParent.SetActive(!_isShowMessage || !_isShowOtherRank);
        ProcessButtonState();

        messagePanel.SetActive(!_isShowOtherRank && _isShowMessage);
        backBtnParent.SetActive(_isShowOtherRank && _isShowMessage);

        // Visibility is set last, so the screen appears with its contents already filled.
        resultPanel.SetActive(isShowResult);
        gameObject.SetActive(isShowResult);
    }

    /// <summary> 重置結算畫面(讓結算畫面隱藏並且重置結果動畫) </summary>
    public void ResetESportPanel()
    {
        ShowResultPanel(false);
        gameObject.SetActive(false);
        resultAnimationHorn.SetActive(false);
        resultAnimationRibbon.SetActive(false);

        // Restores full alpha on both intro images, keeping their RGB, so a later animation starts
        // from opaque images.
        var hornImage = resultAnimationHorn.GetComponent<Image>();
        var hornImageColor = hornImage.color;
        hornImage.color = new Color(hornImageColor.r, hornImageColor.g, hornImageColor.b, 1);

        var ribbonImage = resultAnimationRibbon.GetComponent<Image>();
        hornImageColor = ribbonImage.color;
        ribbonImage.color = new Color(hornImageColor.r, hornImageColor.g, hornImageColor.b, 1);
    }
    
    /// <summary> 處理結算其他人顯示排名 </summary>
    private async UniTask ProcessOthersRanking()
    {
        // Fetch or layout errors stop here with a log, so ShowResultPanel continues without a
        // leaderboard.
        try
        {
            await GetContestRank();
            ControlRankingPanel();
        }
        catch (Exception e)
        {
            Debug.LogError("ProcessOthersRanking Error : " + e.Message);
        }
    }

    /// <summary> 取得結算排行榜資訊 </summary>
    private async UniTask GetContestRank()
    {
        try
        {
            var request = APIMap.GetContestRank();
            var response = await Singleton<RequestManager>.Instance.DoQueryAsync(request, HTTPMethods.Get);
            ParseRankingData(response);
        }
        catch (Exception error)
        {
            // Logs the full exception, then rethrows it to ProcessOthersRanking.
            Debug.LogError($"Error when GetContestRank : {error}");
            throw;
        }
    }

    /// <summary> 演算Server回傳的訊息, 存成排名資訊 </summary>
    private void ParseRankingData(ServerResponse response)
    {
        // Cleared first, so an empty response leaves no entries, and ControlRankingPanel then
        // hides every top slot.
        _rankingData.Clear();
        var responseList = response.GetListJsonData();
        if (responseList.Count <= 0) return;
        // Each item must be a dictionary with name and score keys, or the cast or lookup throws.
        foreach (Dictionary<string, object> item in responseList)
        {
            var tmpList = new List<string>
            {
                item["name"].ToString(),
                item["score"].ToString()
            };
            _rankingData.Add(tmpList);
        }
    }

    /// <summary> 操控結算頁面的排行榜版面, 前三名及其他名 </summary>
    private void ControlRankingPanel()
    {
        rankingPanel.SetActive(true);
        // Example: 2 entries fill slots 0 and 1, hide slot 2 and hide otherRankGroup.
        for (var index = 0; index < topThreeRank.Count; index++)
        {
            if (index >= _rankingData.Count) topThreeRank[index].SetActive(false);
            else
            {
                topThreeRank[index].SetActive(true);
                topThreeRank[index].transform.Find("TeamName").GetComponent<Text>().text
                    = _rankingData[index][0];
                topThreeRank[index].transform.Find("Score").GetComponent<Text>().text
                    = _rankingData[index][1];
            }
        }

        otherRankGroup.SetActive(_rankingData.Count>MaxImportantRank);
        if (_rankingData.Count <= MaxImportantRank) return;
        // Removes the top three from _rankingData itself, so afterwards it holds only the
        // remaining entries until the next fetch refills it.
        for (var i = 0; i < MaxImportantRank; ++i) _rankingData.RemoveAt(0);
        for (var index = 0; index < _rankingData.Count; index++)
        {
            if (index + 1 > otherRankList.Count)
            {
                // Grows the pool by cloning the template when the remaining entries outnumber the
                // rows.
                var newRankingUi = Instantiate(otherRankList[0]);
                newRankingUi.SetParent(scrollCalculator.gameObject);
                otherRankList.Add(newRankingUi);
            }
            var data = otherRankList[index].GetComponent<ESportRankingData>();
            // Row index 0 is overall rank 4; for example, 6 entries give rows ranked 4, 5 and 6.
            data.rank.text = (index + 3 + 1).ToString();
            data.gcName.text = _rankingData[index][0];
            data.score.text = _rankingData[index][1];
        }

        // Destroys rows left over from a longer earlier result, from the end, so indices below
        // stay valid.
        for (var i = otherRankList.Count - 1; i >= _rankingData.Count; --i)
        {
            Destroy(otherRankList[i]);
            otherRankList.RemoveAt(i);
        }
        
        // Recomputes the scroll content size after the row count changed.
        scrollCalculator.InitializeScrollerContentRect(ContentSizeFitter.FitMode.PreferredSize, 
            ScrollerContentCaculator.ContentType.Image);
    }

    /// <summary> 依目前語系切換按鈕圖片的顯示 </summary>
    private void ProcessButtonState()
    {
        // Under each listed parent, enables only the images whose GameObject name LanguageUtil
        // reports as the current language code.
        for (var i = 0; i < imageParentList.Count; ++ i)
        {
            var childImages = imageParentList[i].GetComponentsInChildren<Image>();
            for(var d = 0; d < childImages.Length; ++d)
                childImages[d].enabled = Singleton<LanguageUtil>.Instance.IsCurrentLanguageCode(childImages[d].gameObject.name);
        }
    }
}
