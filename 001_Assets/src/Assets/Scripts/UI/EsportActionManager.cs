/*
 * Runs a contest course on screen. Before the start, a hint board shows the start time; in the
 * last ten seconds it shows a per-second countdown. At the start the board slides away and the map
 * refreshes. During the contest, Update rewrites the clock every frame; when time runs out, it
 * fetches the result by POST and plays it through ESportResultController. StartCheckContestState
 * is the entry point: it loads the current course through InitializeSetting and then starts at
 * once or schedules the countdown with Invoke. _isContestStarted gates Update and splits
 * SlideOutPanelAndGameStart into two passes. OnApplicationPause re-evaluates the state on resume,
 * and ManuallyUpdateContestTime overrides the course times.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using DaltetoRealtime;
using UniRx.Async;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Serialization;

/// <summary> 處理電競活動的繪製UI與呈現結果</summary>
public class EsportActionManager : Singleton<EsportActionManager>
{
    /// <summary> 處理排行榜 UI 的控制 </summary>
    public PanelEsport esportPanel;

    /// <summary> 活動倒數提示板 </summary>
    public GameObject hintBoard;
    /// <summary> 活動結算畫面的管理 </summary>
    public ESportResultController resultController;
    /// <summary>
    /// The board that slides out at the start; its y is saved in _boardPosY so GameStart can put it
    /// back.
    /// </summary>
    public RectTransform board;
    public Text contestTime;
    /// <summary>
    /// Clock text once the contest has ended or its timer is disabled.
    /// </summary>
    private const string EndTime = "00:00:00";
    /// <summary>
    /// Filled from contest_result and handed to ShowResultPanel when _isShowWinPanel is set.
    /// </summary>
    private Dictionary<string, object> _resultData = new Dictionary<string, object>();

    public Text esportHintTitle;
    public Text esportHintTime;
    public Text esportHintToStart;
    public Text esportHintCountDown;

    private Course _course;
    private bool _isContestStarted;
    private bool _isShowWinPanel;
    /// <summary>
    /// Whole seconds to wait before the ten-second countdown begins, set by CountRemainTime.
    /// </summary>
    private long _remainTime;
    /// <summary>
    /// Remaining contest time; Update acts only on whether it has gone negative.
    /// </summary>
    private long _totalContestTime;
    private const int CountDownTime = 10;
    private int _countDownTime;
    /// <summary>
    /// Board y saved before the slide-out; while it is zero, GameStart skips both the restore and
    /// the map refresh.
    /// </summary>
    private float _boardPosY;
    private RectTransform _hintBoardRec;
    
    /// <summary> 當 App 暫停與恢復時則重新更新活動狀態 </summary>
    /// <param name="hasPause"> App 暫停為 true; 恢復為 false </param>
    private void OnApplicationPause(bool hasPause)
    {
        // Acts only on resume with a known course; the pending countdown is cancelled so it
        // restarts from the recomputed time.
        if (_course == null || hasPause) return;
        CancelInvoke(nameof(ShowCountDownAnimation));
        // Past the end this only stops clock updates; no result is fetched on this path.
        if (DateTime.Now > _course.parameter.Config.CourseEndTime) _isContestStarted = false;
        else if (DateTime.Now > _course.parameter.Config.CourseStartTime)
        {
            _isContestStarted = true;
            GameStart();
        }
        else
        {
            CountRemainTime();
            // Invoke takes seconds, so the countdown starts _remainTime seconds from now.
            Invoke(nameof(ShowCountDownAnimation), _remainTime);
        }
    }

    /// <summary> 更新活動時間 </summary>
    private void Update()
    {
        // UpdateContestTime recomputes the time every frame; once it turns negative, the result is
        // fetched once and updates stop. Because seconds are truncated, 0.5 s past the end still
        // reads 0, and 1.2 s past reads -1 and triggers it.
        if (!_isContestStarted) return;
        UpdateContestTime();
        if (_totalContestTime >= 0) return; // 不需要更新但需連續執行來更新時間

        // 更新結算畫面, 停止更新時間
        UpdateContestResult();
        _isContestStarted = false;
    }
    
    /// <summary> 手動設定活動開始與結束時間(秒), 並重新檢測活動狀態 </summary>
    public void ManuallyUpdateContestTime(int startSecond, int endSecond)
    {
        // _course must already be set by an earlier StartCheckContestState.
        if (!_course.IsContest) return;

        // 設定開始與結束時間, 若秒數小於零則恢復到原先設定的時間
        var startTime = startSecond <= 0 ? _course.parameter.Config.CourseStartTime 
            : DateTime.Now.AddSeconds(startSecond);
        var endTime = endSecond <= 0 ? _course.parameter.Config.CourseEndTime 
            : DateTime.Now.AddSeconds(endSecond);
        
        _course.UpdateCourseTime(startTime, endTime);
        // Once started, only the course times change and the state is not re-checked.
        if (_isContestStarted) return;
        // Invoke開始前的倒數計時與動畫(自動更新地圖)
        StartCheckContestState();
    }

    /// <summary> 更新右下角的活動資訊 </summary>
    public void UpdateEsportPanelData()
    {
        esportPanel.UpdateContestInfo();
    }

    /// <summary> 關閉右下角的活動資訊 </summary>
    public void CloseEsportPanel()
    {
        esportPanel.gameObject.SetActive(false);
    }

    /// <summary> 開始檢測活動狀態(開始, 延遲) </summary>
    public void StartCheckContestState()
    {
        InitializeSetting();

        // This branch also runs after the end time; Update then sees negative time at once and
        // fetches the result.
        if (DateTime.Now > _course.parameter.Config.CourseStartTime)
        {
            _isContestStarted = true;
            GameStart();
        }
        else
        {
            CountRemainTime();
            Invoke(nameof(ShowCountDownAnimation), _remainTime);
        }
    }

    /// <summary>
    /// 初始化電競的設定(提示板, 右下角排行榜的設定)
    /// </summary>
    private void InitializeSetting()
    {
        // A different current course clears the started flag, so Update stops until the state is
        // re-checked.
        if (_course == null) _course = Singleton<CourseManager>.Instance.CurrentCourse;
        if (_course.id != Singleton<CourseManager>.Instance.CurrentCourse.id)
        {
            _isContestStarted = false;
            _course = Singleton<CourseManager>.Instance.CurrentCourse;
        }
        if (_hintBoardRec == null) _hintBoardRec = hintBoard.GetComponent<RectTransform>();
        esportPanel.gameObject.SetActive(true);
        // The course's special rules toggle the clock, the personal rank and the instant top-ten
        // displays.
        contestTime.transform.parent.gameObject.SetActive(_course.parameter.ContestSpecialRule.IsEnableTimer);
        esportPanel.personalRankObj.SetActive(_course.parameter.ContestSpecialRule.IsEnableGcScoreRank);
        esportPanel.topTenRankObj.SetActive(_course.parameter.ContestSpecialRule.IsEnableInstantRank);
        // Ended: the clock reads 00:00:00 and the hint board is left as it is.
        if (DateTime.Now > _course.parameter.Config.CourseEndTime)
        {
            _totalContestTime = 0;
            contestTime.text = EndTime;
            return;
        }

        // Before the start: show the board in its pre-countdown mode with the start time.
        if (DateTime.Now < _course.parameter.Config.CourseStartTime)
        {
            hintBoard.SetActive(true);
            SwitchTextTipActiveState(false);
            esportHintTime.text = _course.parameter.Config.CourseStartTime.ToString("MM/dd H:mm");
        }

        // The first clock text is the full contest length, not the time left from now.
        _totalContestTime = (long) (_course.parameter.Config.CourseEndTime - _course.parameter.Config.CourseStartTime)
            .TotalMilliseconds;
        var remainTime = _course.parameter.Config.CourseEndTime - _course.parameter.Config.CourseStartTime;
        // 已開啟計時器且還超過一天，則時間改為 24H + mm:ss
        if (remainTime.Days > 0)
        {
            // Example: a length of 26:05:07 has Days 1 and Hours 2, giving 1*24+2 = 26, and mm:ss
            // of the offset gives "05:07", so the text is "26:05:07".
            var time = new DateTime().Add(TimeSpan.FromMilliseconds(_totalContestTime));
            var format = remainTime.Days * 24 + remainTime.Hours;
            contestTime.text = $@"{format.ToString()}:{time:mm:ss}";
        }
        else contestTime.text = $"{remainTime:T}".Split('.')[0]; // 已處理倒數秒數轉換(防止越界)
    }

    /// <summary> 開始前倒數 10 秒動畫, 歸零時開始比賽 </summary>
    private void ShowCountDownAnimation()
    {
        // At zero, shows the start text and slides the board out 0.3 s later.
        if (_countDownTime <= 0)
        {
            esportHintCountDown.text = "比賽開始";
            Invoke(nameof(SlideOutPanelAndGameStart), 0.3f); // 讓 "比賽開始"有閃爍時間
            return;
        } 
        // Each tick shows and bounces the number, decrements it and re-invokes itself after 1 s; a
        // start value of 3 shows 3, 2, 1, then the start text on the fourth tick.
        SwitchTextTipActiveState(true);
        esportHintCountDown.text = _countDownTime.ToString();
        EffectUtil.Instance.ScaleBounce(esportHintCountDown.gameObject, 1);
        _countDownTime--;
        Invoke(nameof(ShowCountDownAnimation), 1);
    }

    /// <summary> 滑出倒數提示板, 並重新更新地圖 </summary>
    private void SlideOutPanelAndGameStart()
    {
        // 若活動狀態不為開始則重新執行(應付結束時間更近時)
        if(_isContestStarted) GameStart();
        else
        {
            // First pass: saves the board y, slides the board out over 1.2 s, marks the contest
            // started and calls itself again after 1.3 s, when the slide is done; the second pass
            // sees the flag and runs GameStart.
            _boardPosY = board.position.y;
            EffectUtil.Instance.Slide(board, _hintBoardRec, 1.2f, false, true, false);
            _isContestStarted = true;
            Invoke(nameof(SlideOutPanelAndGameStart), 1.3f);
        }
    }

    /// <summary> 比賽開始時, 改變提示板狀態並重新更新座標與地圖資訊 </summary>
    private async void GameStart()
    {
        hintBoard.SetActive(false);
        // Without a saved y the board was never slid out, so neither the restore nor the map
        // refresh runs.
        if (Math.Abs(_boardPosY) < 0.001f) return;
        var position = board.position;
        position = new Vector3(position.x, _boardPosY, position.z);
        board.position = position;
        await Singleton<MapManager>.Instance.RefreshMap();
    }

    /// <summary> 開啟計時後, 計時顯示的更新 </summary>
    private void UpdateContestTime()
    {
        // Whole seconds until the end, truncated toward zero.
        _totalContestTime = (long)(_course.parameter.Config.CourseEndTime - DateTime.Now).TotalSeconds;
        // A disabled timer also shows the end text while the contest is still running.
        if (_totalContestTime <= 0 || !_course.parameter.ContestSpecialRule.IsEnableTimer)
        {
            contestTime.text = EndTime;
            return;
        }

        var remainTime = _course.parameter.Config.CourseEndTime - DateTime.Now;
        // 已開啟計時器且還超過一天，則時間改為 24H + mm:ss
        if (remainTime.Days > 0)
        {
            // Same hours-plus-mm:ss layout as InitializeSetting, built here from seconds.
            var time = new DateTime().Add(TimeSpan.FromSeconds(_totalContestTime));
            var format = remainTime.Days * 24 + remainTime.Hours;
            contestTime.text = $@"{format.ToString()}:{time:mm:ss}";
        }
        else contestTime.text = $"{remainTime:T}".Split('.')[0]; // 已處理倒數秒數轉換(防止越界)
    }

    /// <summary>
    /// 與 Server 取得結果結算資訊更新結算畫面, 處理重置結算畫面
    /// </summary>
    private async void UpdateContestResult()
    {
        // If the fetch throws, nothing after it runs. Otherwise the intro plays, ResetESportPanel
        // hides the screen and restores alpha, and the panel reopens with data only when
        // _isShowWinPanel is set.
        await GetContestResult();
        await resultController.ShowResultAnimation();
        resultController.ResetESportPanel();
        if (_isShowWinPanel) resultController.ShowResultPanel(true, _resultData);
    }
    
    /// <summary> 向Server取得結果結算資訊 </summary>
    private async UniTask GetContestResult()
    {
        try
        {
            var request = APIGameCharacter.GetContestResult();
            var response = await Singleton<RequestManager>.Instance.DoQueryAsync(request, HTTPMethods.Post);
            ParseContestResultData(response);
        }
        catch (Exception error)
        {
            // Logs the full exception, then rethrows, which stops UpdateContestResult.
            Debug.LogError($"Error when GetContestResult : {error}");
            throw;
        }
    }

    /// <summary>
    /// 切換倒數後轉換文字提示的狀態(比賽開始前, 比賽開始倒數 10秒)
    /// </summary>
    /// <param name="isCountDown"> true => 比賽開始倒數 10秒, false => 比賽開始前 </param>
    private void SwitchTextTipActiveState(bool isCountDown)
    {
        esportHintTitle.gameObject.SetActive(!isCountDown);
        esportHintTime.gameObject.SetActive(!isCountDown);
        esportHintToStart.gameObject.SetActive(!isCountDown);
        esportHintCountDown.gameObject.SetActive(isCountDown);
    }

    /// <summary> 解析結果結算資訊 </summary>
    /// <param name="response"> Server回應的資訊 </param>
    private void ParseContestResultData(ServerResponse response)
    {
        // With no contest_result the panel is suppressed. Without a show_panel key,
        // _isShowWinPanel keeps its previous value.
        _resultData.Clear();
        var responseData = response.GetJsonData();
        if (!responseData.ContainsKey("contest_result") || responseData["contest_result"] == null) 
            _isShowWinPanel = false;
        else
        {
            // The server's dictionary replaces the cleared one as _resultData.
            _resultData = (Dictionary<string, object>) responseData["contest_result"];
            if (_resultData.ContainsKey("show_panel")) _isShowWinPanel = Convert.ToBoolean(_resultData["show_panel"]);
        }
    }

    /// <summary> 計算倒數計時的時間 </summary>
    private void CountRemainTime()
    {
        // Example: a start 25.7 s away gives 25, so a 10-step countdown after 15 s; 6.2 s away
        // gives a 6-step countdown starting at once.
        _remainTime = (long)(_course.parameter.Config.CourseStartTime - DateTime.Now).TotalSeconds;
        _countDownTime = _remainTime > CountDownTime ? CountDownTime : (int)_remainTime;
        _remainTime = _remainTime > CountDownTime ? _remainTime - CountDownTime : 0;
    }
}
