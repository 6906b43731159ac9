/*
 * Holds the detail data for one cell, fetched on demand. Refresh posts a HexagonInfo request
 * through RequestManager, and ParseHexInfo overwrites the fields from the response. UpdateHp
 * applies HP changes between fetches and remembers the prior value.
 */
using System.Collections.Generic;
using UniRx.Async;
using BestHTTP;
using CSharpFunctionalExtensions;
using DirtyWords.Extensions.Custom;

public class HexInfo {
  public int maxExp { get; private set; }
  public int currentExp { get; private set; }
  public int maxHp { get; private set; }
  /// <summary>
  /// Only UpdateHp sets this; ParseHexInfo leaves it untouched.
  /// </summary>
  public int previousHp { get; private set; }
  public int currentHp { get; private set; }
  public int level { get; private set; }
  public bool isWild { get; private set; }
  public int owner_id { get; private set; }
  public int owner_gcid { get; private set; }
  public bool canFight { get; private set; }
  public bool canTrain { get; private set; }
  public string ownerNickname { get; private set; }
  public string cantFightMessage { get; private set; }
  public string cantTrainMessage { get; private set; }
  public string teamName { get; private set; }

  public List<int> hexMonsterIds = new List<int> ();
  public List<Monster> monsters = new List<Monster> ();

  private bool _isRefreshing;

  public void UpdateHp (int newMaxHp, int newCurrentHp) {
    previousHp = currentHp;
    currentHp = newCurrentHp;
    maxHp = newMaxHp;
  }

  public async UniTask Refresh (HexCoord hexCoord) {
    // A call made while another is in flight returns at once without waiting. Its caller may
    // therefore still read the data from before the pending response.
    if (_isRefreshing)
      return;

    _isRefreshing = true;

    var request = APIMap.HexagonInfo (hexCoord);
    try {
      var response = await Singleton<RequestManager>.Instance.DoQueryAsync (request, HTTPMethods.Post);
      ParseHexInfo (new APIMap.HexagonInfoResponse (response.GetJsonData ()));
    } finally {
      _isRefreshing = false;
    }
  }

  private void ParseHexInfo (APIMap.HexagonInfoResponse hexagonInfoResponse) {
    maxExp = hexagonInfoResponse.MapExp;
    currentExp = hexagonInfoResponse.CurrentExp;
    maxHp = hexagonInfoResponse.MaxHp;
    currentHp = hexagonInfoResponse.CurrentHp;
    level = hexagonInfoResponse.Level;
    isWild = hexagonInfoResponse.IsWild;
    ownerNickname = hexagonInfoResponse.OwnerNickname.SanitizeDirtyWordsWithLovePaGamO ();
    owner_id = hexagonInfoResponse.OwnerId;
    owner_gcid = hexagonInfoResponse.OwnerGcId;
    teamName = hexagonInfoResponse.TeamName;
    // A null status means allowed. Otherwise the status is translated by ServerTranslationManager
    // into the message.
    canFight = hexagonInfoResponse.CantFightStatus == null;
    canTrain = hexagonInfoResponse.CantTrainStatus == null;
    cantFightMessage = canFight ? string.Empty : Singleton<ServerTranslationManager>.Instance.T (hexagonInfoResponse.CantFightStatus, null);
    cantTrainMessage = canTrain ? string.Empty : Singleton<ServerTranslationManager>.Instance.T (hexagonInfoResponse.CantTrainStatus, null);

    // Energy save mode overrides whatever the server said about training.
    if (Singleton<AttackManager>.Instance.IsSaveEnergyModeEnable ()) {
      canTrain = false;
      cantTrainMessage = I2.Loc.ScriptLocalization.Get ("Map/Train/Tip/NotAvailableInEnergySaveMode");
    }

    // Both lists are rebuilt together, so hexMonsterIds[i] belongs to monsters[i].
    hexMonsterIds.Clear ();
    monsters.Clear ();
    foreach (var monster in hexagonInfoResponse.Monsters) {
      hexMonsterIds.Add (monster.HmId);
      var m = new Monster {
        id = monster.Id,
        url = monster.Url,
        name = monster.Name,
        level = monster.Level
      };
      monsters.Add (m);
    }
  }
}
