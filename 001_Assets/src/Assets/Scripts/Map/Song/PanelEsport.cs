/*
 * Fetches contest info from the server and shows the player's rank, score and participant total.
 * UpdateContestInfo awaits GetContestInfo, which toggles the two rank views by the data and the
 * course rules and then parses the response. Any failure is only logged, and the texts then show
 * the previous values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using BestHTTP;

public class PanelEsport : Singleton<PanelEsport>
{
  public Button btnLiveRanking;

  public GameObject personalRankObj;
  public GameObject topTenRankObj;
  public ImageNumber numberScore;
  public ImageNumber numberRank;

  public Text txtPosition;
  [FormerlySerializedAs("totalPosision")]
  public int totalPosition = 0;
  public int rank = 0;
  public int score = 0;

  public List<string> topTenData = new List<string>();

  private void Start()
  {
    btnLiveRanking.onClick.AddListener(OpenLiveRanking);
  }

  public async void UpdateContestInfo()
  {
    await GetContestInfo();
    UpdateContestText();
  }

  private static void OpenLiveRanking()
  {
    Singleton<PanelLiveRanking>.Instance.Show();
  }

  private async UniRx.Async.UniTask GetContestInfo()
  {
    try
    {
      var request = APIMap.GetContestInfo();
      var response = await Singleton<RequestManager>
        .Instance
        .DoQueryAsync(request, HTTPMethods.Post);
      CheckNullData(response);
      ParseContestInfo(response);
    }
    catch
    {
      Debug.LogError("Parse Contest Data Error");
    }
  }

  private void CheckNullData(ServerResponse response)
  {
    var dictionary = response.GetJsonData();
    var courseParameter = Singleton<CourseManager>
      .Instance
      .CurrentCourse
      .parameter;
    // Personal rank shows only when its data is present and non-empty and the course enables score
    // ranking. Top ten needs a non-empty list and instant ranking enabled.
    personalRankObj.SetActive(dictionary["personal_rank_data"] != null
      && ((Dictionary<string, object>)dictionary["personal_rank_data"]).Count > 0
      && courseParameter.ContestSpecialRule.IsEnableGcScoreRank);
    topTenRankObj.SetActive(((List<object>)dictionary["top_ten_rank_data"]).Count > 0
      && courseParameter.ContestSpecialRule.IsEnableInstantRank);
  }

  private void ParseContestInfo(ServerResponse response)
  {
    var dictionary = response.GetJsonData();
    var personalData = dictionary["personal_rank_data"] as Dictionary<string, object>;
    // Empty personal data skips parsing, so rank, score and total keep their previous values.
    if (personalData != null && personalData.Count > 0)
    {
      ParsePersonalData(personalData);
    }
    ParseTopTenData(dictionary["top_ten_rank_data"] as List<object>);
  }

  private void ParsePersonalData(IReadOnlyDictionary<string, object> personalData)
  {
    totalPosition = Convert.ToInt32(personalData["total"]);
    rank = Convert.ToInt32(personalData["rank"]);

    // Ranks at or above this value are shown as 0.
    const int noRankDefaultValue = 9999999;
    if (rank >= noRankDefaultValue)
    {
      rank = 0;
    }
    score = Convert.ToInt32(personalData["score"]);
  }

  private void ParseTopTenData(IEnumerable<object> topTenDataArray)
  {
    // Rebuilt on every fetch as "name_score" strings, e.g. name player and score 350 give
    // "player_350".
    topTenData.Clear();
    foreach (var element in topTenDataArray)
    {
      var data = (Dictionary<string, object>)element;
      var dataString = string.Format("{0}_{1}", data["name"],
          Convert.ToInt32(data["score"]).ToString());
      topTenData.Add(dataString);
    }
  }

  private void UpdateContestText()
  {
    numberRank.SetNumber(rank);
    numberScore.SetNumber(score);
    txtPosition.text = totalPosition.ToString();
  }
}
