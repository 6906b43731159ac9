/*
 * Holds the signed-in user and works on that user's game character: reading it, applying
 * map-refresh updates, changing money and backpack items, and posting account and character
 * requests through RequestManager. Two map-refresh observers registered in Awake call back into
 * SetMapRefreshGcAndWork and SetMapRefreshBackpackItemsAndWork. Most character methods go through
 * CurrentGc, which is null when the user is signed out or there is no user. ParseSelectedUser
 * builds a separate User for another player from a server response.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using Valderix.Exceptions;
using DirtyWords.Extensions.Custom;
using UniRx.Async;
using UnityEngine;

public class UserManager : Singleton<UserManager>
{
  public  User currentUser;

  /// <summary>
  /// Both observers join the same MapRefresh subject, which updates them in attach order:
  /// game-character fields first, then backpack items.
  /// </summary>
  private void Awake() {
    GameEventManager.Instance.RegisterObserver(GameEvent.MapRefresh, new MapRefreshObserverUserManager(this));
    GameEventManager.Instance.RegisterObserver(GameEvent.MapRefresh, new MapRefreshObserverUserBackpackItems(this));
  }

  public void ResetCurrentUser() {
    currentUser = null;
  }

  public Gamecharacter CurrentGc() {
    // Returns null while signed out, even if currentUser is still set.
    return (!Singleton<AccountProviderManager>.Instance.IsSignOut && currentUser != null) ? currentUser.Gc() : null;
  }

  /// <summary>
  /// Each field goes through CurrentGc, so a signed-out state or a missing user throws at the first
  /// assignment. MapMenu is refreshed only after all eight fields are copied.
  /// </summary>
  public void SetMapRefreshGcAndWork(GamecharacterAttr attr) {
    CurrentGc().level = attr.level;
    CurrentGc().exp = attr.exp;
    CurrentGc().quota = attr.quota;
    CurrentGc().money = attr.money;
    CurrentGc().in_holiday_mode = attr.in_holiday_mode;
    CurrentGc().room_id = attr.room_id;
    CurrentGc().novice_protection = attr.novice_protection;
    CurrentGc().left_gift_quota = attr.left_gift_quota;
    Singleton<MapMenu>.Instance.UpdateGcDataValues();
  }

  public void SetMapRefreshBackpackItemsAndWork(BackpackItemAttr attr) {
    CurrentGc().UpdateBackpackItems(attr);
  }

  public bool HasCurrentGc() {
    // Unlike CurrentGc, this ignores the sign-out state. When signed out with a user still set, it
    // can return true while CurrentGc returns null.
    return currentUser?.Gc() != null;
  }

  public bool IsInRegion(string region) {
    // A China build never counts as being in any region, whatever the stored preference is.
    if (Singleton<BuildConfig>.Instance.IsChinaVersion()) {
      return false;
    }

    return PreferenceManager.Region == region;
  }

  public async UniTask DoChangePassword(string orgPassword, string newPassword) {
    var request = APIUsers.ChangePassword(orgPassword, newPassword);
    await Singleton<RequestManager>.Instance.DoQueryAsync(request, HTTPMethods.Post);
  }

  public async UniTask UpdateBackpackItem(int id, int itemAmount, int totalPrice) {
    // Money changes locally before the quantity call is awaited, so if that call fails the money
    // change is kept.
    CurrentGc().money += totalPrice;
    await CurrentGc().SetBackpackItemQuantity(id, itemAmount);
  }

  public UniTask<Sprite> GetUserAvatarImage(string url)
  {
    // An empty URL, or any URL containing .gif, even inside a query string such as a.png?x=.gif,
    // completes at once with a null sprite and nothing is loaded.
    if (IsIllegalAvatarUrl(url))
    {
      UniTaskCompletionSource<Sprite> task = new UniTaskCompletionSource<Sprite>();
      task.TrySetResult(null);
      return task.Task;
    }

    return ImageUtil.GetSpriteFromUrl(url);
  }

  public void ResetCurrentUserNickName()
  {
    if (currentUser == null)
    {
      return;
    }

    currentUser.nickname = null;
    PreferenceManager.IsUserInfoEmpty = true;
   
  }

  public void ResetCurrentGcCharacter()
  {
    if (currentUser == null)
    {
      return;
    }
    
    // CurrentGc can be null while signed out even though currentUser exists, which is why the call
    // is null-conditional.
    CurrentGc()?.ResetCharacter();
  }

  public async UniTask HolidayMode()
  {
    var request = APIGameCharacter.EnableHolidayMode(CurrentGc().id);
    await Singleton<RequestManager>.Instance.DoQueryAsync(request, HTTPMethods.Post);
  }
  
  public async UniTask FreeRespawn()
  {
    try
    {
      var request = APIGameCharacter.FreeRespawn(CurrentGc().id);
      
      await Singleton<RequestManager>.Instance.DoQueryAsync(request, HTTPMethods.Post);
    }
    catch (Exception e)
    {
      throw e;
    }
  }

  public async UniTask<User> GetUserByGcId(int id)
  {
    var request = APIUsers.GetUserInfo(id);
    var serverResponse =  await Singleton<RequestManager>.Instance.DoQueryAsync(request, HTTPMethods.Post);
    return ParseSelectedUser(serverResponse, id);
  }

  public async UniTask MergeItTeacherAccount(string username, string password)
  {
    var request = APIUsers.MergeItTeacherAccount(username, password);
    await Singleton<RequestManager>.Instance.DoQueryAsync(request, HTTPMethods.Post);
  }

  public void CheckAccountMergeStatus()
  {
    if (currentUser.need_merge_account)
    {
      throw new AccountNeedToMergeException();
    }
  }

  private static bool IsIllegalAvatarUrl(string url)
  {
    return string.IsNullOrEmpty(url) || url.Contains(".gif");
  }

  private static User ParseSelectedUser(ServerResponse response, int gcid)
  {
    var jsonData = response.GetJsonData();
    var userData = (Dictionary<string,object>)jsonData["user"];
    var gamecharacterData = (Dictionary<string,object>)jsonData["gamecharacter"];
    
    // The returned user gets id 0; only its game character carries the requested id. The nickname
    // key is read without a presence check.
    var user = new User() { id = 0};
    user.nickname = userData["nickname"] == null ? 
      string.Empty : 
      userData["nickname"].ToString().SanitizeDirtyWordsWithLovePaGamO();
    user.avatar_url = !userData.ContainsKey("photo_url") || userData["photo_url"] == null ? 
      string.Empty : 
      userData["photo_url"].ToString();
        
    // character_id, exp, hexagons_count, level, money and problem_solving are required. The two
    // rank strings default to "?" when their keys are absent.
    var gc = new Gamecharacter
    {
      id = gcid,
      character_id = Convert.ToInt32(gamecharacterData["character_id"]),
      exp = Convert.ToInt32(gamecharacterData["exp"]),
      hexagon_occupation = Convert.ToInt32(gamecharacterData["hexagons_count"]),
      level = Convert.ToInt32(gamecharacterData["level"]),
      money = Convert.ToInt32(gamecharacterData["money"]),
      problem_solving = Convert.ToInt32(gamecharacterData["problem_solving"]),
      problem_solving_rank =gamecharacterData.ContainsKey("normal_rank_problem") ?
        gamecharacterData["normal_rank_problem"].ToString() 
        : "?",
      hexagon_occupation_rank = gamecharacterData.ContainsKey("normal_rank_hexagon") ?
        gamecharacterData["normal_rank_hexagon"].ToString() 
        : "?",
    };

    // 交友邀請
    if (gamecharacterData.ContainsKey(key: "invited_status"))
    {
      var invitedStatus = gamecharacterData["invited_status"] as Dictionary<string, object>;
      // Each flag is false unless its key is present, and a value that is present must be a bool.
      gc.isInvited = invitedStatus.ContainsKey("invited") && (bool) invitedStatus["invited"];
      gc.is_friend = invitedStatus.ContainsKey("is_friend") && (bool) invitedStatus["is_friend"];
    }

    user.SetGc(gc);
    return user;
  }

  public void UserInfoCheck()
  {
    if (currentUser == null)
    {
      throw new Exception("No user found, cannot update info");   
    }

    // The preference flag is set before this method returns or throws, so callers can read it
    // after catching UserNeedInfoException.
    if (currentUser.IsNeedAddUserInfo())
    {
      PreferenceManager.IsUserInfoEmpty = true;
      throw new UserNeedInfoException();
    }

    PreferenceManager.IsUserInfoEmpty = false;
  }

}
