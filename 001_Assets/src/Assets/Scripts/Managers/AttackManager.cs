/*
 * Runs the battle flow against the server: starting a train or attack on a hex, resuming a fight
 * still open in a room, submitting answers and giving up. Three static fields hold the state that
 * the UI reads through getters. DoBattle and ParseTryAttackResult fill the try-attack result,
 * ParseResumeFight fills the resume state, and ParseSubmitResult fills the attack result. A fight
 * normally runs DoTrain or DoAttack, then DoSubmit, which reads the battle type, clears the try
 * and resume state, leaves the room, posts the answers and parses the outcome. DoGiveUp clears the
 * same state without submitting, and FightingCheck resumes a fight whenever the current Gc still
 * has a room.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Valderix.Exceptions;
using UniRx.Async;

public class AttackManager : Singleton<AttackManager>
{
    /// <summary>
    /// Values start at 1, so Train is 2 and Practice is 3; they are stored as ints in
    /// PreferenceManager.LastBattleType, TryAttackResult.BattleType and AttackResult.battle_type,
    /// and cast back.
    /// </summary>
    public enum BattleType
    {
        Attack = 1,
        Train,
        Practice
    }

    /// <summary>
    /// DoBattle handles these two server error codes by reloading the map; any other code is
    /// rethrown.
    /// </summary>
    private const string ErrorCodeIllegalOperation = "GENERAL005";
    private const string ErrorCodeShouldNotInRoom = "ROOM001";

    /// <summary>
    /// Compared with the "type" field of a resume response to choose how its questions are parsed.
    /// </summary>
    private const string RoomTypeExamMission = "exam_mission";
    private const string RoomTypePractice = "practice";

    /// <summary>
    /// These are static so the static parse helpers can write them, and they are shared by every
    /// caller for the life of the process.
    /// </summary>
    private static TryAttackResult _tryAttackResult;
    private static ResumeFight _resumeFight;
    private static AttackResult _attackResult;
    
    /// <summary>
    /// Sent with every attack request; ToggleSaveEnergyMode flips it and nothing here resets it.
    /// </summary>
    private bool _isSaveEnergyMode;

    public bool IsSaveEnergyModeEnable()
    {
        return _isSaveEnergyMode;
    }
    public void ToggleSaveEnergyMode()
    {
        _isSaveEnergyMode = !_isSaveEnergyMode;
    }

    /// <summary>
    /// A room_id of -1 means the Gc is not in a room; with no current Gc this returns false, while
    /// FightingCheck throws in the same case.
    /// </summary>
    public bool IsResumeFight()
    {
        var currentGc = UserManager.Instance.CurrentGc();
        if (currentGc != null)
        {
            if (currentGc.room_id != -1)
            {
                return true;
            }
            return false;
        }
        else
        {
            return false;
        }
    }

    public async UniTask DoSubmit(string[] answers, int qid, bool isTimeout)
    {
        // Must run before ResetTryAttackResult, because EmitMapRefresh reads the attack
        // coordinates from the try result it is about to clear.
        EmitMapRefresh();

        // The saved preference is the fallback when there is no try result, as after a resumed
        // fight, where only the resume state is filled.
        var battleType = (BattleType) PreferenceManager.LastBattleType;
        if (GetTryAttackResult() != null)
        {
            battleType = (BattleType) GetTryAttackResult().BattleType;
        }

        ResetTryAttackResult();
        ResetResumeFight();

        UserManager.Instance.CurrentGc().LeaveRoom();

        var question = QuestionManager.Instance.GetQuestion(qid);

        // Answers are sent as one array-shaped string; a reading question's first answer is
        // appended unchanged, so it must already be in array-element form.
        var ansBuilder = new StringBuilder("[");

        if (question.ques_type_id == (int)Question.QuestionType.Reading)
        {
            ansBuilder.Append(answers[0]);
        }
        else
        {
            // Example: answers {"A", ""} with isTimeout false gives ["A","NO_ANSWERS"], and an
            // empty array with isTimeout true gives ["TIMEOUT"]; quotes inside answers are not
            // escaped.
            ansBuilder.Append(answers.Length == 0
                ? $"\"{(isTimeout ? "TIMEOUT" : "NO_ANSWERS")}\""
                : string.Join(",", answers.Select(ans => string.IsNullOrEmpty(ans) ? (isTimeout ? "TIMEOUT" : "NO_ANSWERS") : ans).Select(ans => "\"" + ans + "\"").ToArray()));
        }

        ansBuilder.Append("]");

        var requestInfoDic = new Dictionary<string, object>
        {
            { "ans", ansBuilder.ToString() },
        };

        var req = APIRooms.SubmitAnswer(qid, requestInfoDic);
        var response = await RequestManager.Instance.DoQueryAsync(req, BestHTTP.HTTPMethods.Post);

        // Fills _attackResult, which IsAnswerCorrect and the result screens read afterwards.
        ParseSubmitResult(battleType, response);
    }

    /// <summary>
    /// Unlike DoSubmit, this leaves the try-attack result in place and returns the raw response for
    /// the caller to parse.
    /// </summary>
    public async UniTask<ServerResponse> DoSubmitExamAnswers(string answers)
    {
        ResetResumeFight();
        UserManager.Instance.CurrentGc().LeaveRoom();

        var req = APIRooms.ExamSubmit(answers);
        var response = await RequestManager.Instance.DoQueryAsync(req, BestHTTP.HTTPMethods.Post);
        return response;
    }

    public async UniTask DoTrain(int x, int y)
    {
        // Saved before the request so that DoSubmit can still find the battle type even if the try
        // result is gone.
        PreferenceManager.LastBattleType = (int) BattleType.Train;
        var req = APIRooms.Train(x, y);
        await DoBattle(BattleType.Train, req, x, y);
    }

    public async UniTask DoAttack(int x, int y, int hmId = -1)
    {
        PreferenceManager.LastBattleType = (int) BattleType.Attack;
        var req = APIRooms.Attack(x, y, hmId, _isSaveEnergyMode);
        await DoBattle(BattleType.Attack, req, x, y);
    }

    /// <summary>
    /// Shared by train, attack and practice: it records the target hex, posts the request, parses
    /// the outcome into _tryAttackResult and tells other clients about the fight.
    /// </summary>
    static async UniTask DoBattle(BattleType battleType, ValderixRequest req, int x = -1, int y = -1)
    {
        // Attack from practice does not need attackTryResult
        if (battleType != BattleType.Practice) _tryAttackResult = new TryAttackResult(x, y);

        try
        {
            var response = await RequestManager.Instance.DoQueryAsync(req, BestHTTP.HTTPMethods.Post);
            // Status is 0 when the battle started, 1 when there is no quota and 2 when there are
            // not enough questions.
            var status = ParseTryAttackResult(battleType, response);
            _tryAttackResult.Result = status;
            if (battleType == BattleType.Practice) return;

            // Other clients are told to refresh this hex and about the attack on its original
            // owner only after a non-practice request succeeds.
            WebSocketCenter.Instance.EmitMapRefresh(x, y);
            WebSocketCenter.Instance.EmitAttack(_tryAttackResult.OrgOwnerGcId, x, y);
        }
        catch (ResponseHasErrorException e)
        {
            // For these codes the exception is swallowed and the map reloaded, so the caller sees
            // a normal return.
            if (e.ErrorCode == ErrorCodeIllegalOperation || e.ErrorCode == ErrorCodeShouldNotInRoom)
            {
                await MapManager.Instance.RefreshMap();
            }
            else
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Emits the refresh before clearing the try result, for the same reason as DoSubmit; the
    /// resume state and room are cleared only after the request returns, so they stay set if it
    /// throws.
    /// </summary>
    public async UniTask DoGiveUp()
    {
        EmitMapRefresh();

        ResetTryAttackResult();
        ResetAttackResult();

        var req = APIRooms.GiveUp();
        await RequestManager.Instance.DoQueryAsync(req, BestHTTP.HTTPMethods.Post);

        ResetResumeFight();
        UserManager.Instance.CurrentGc().LeaveRoom();
    }

    /// <summary>
    /// Skipped on the main menu, when no screen name is set, and during the tutorial; otherwise a
    /// Gc with a room has its fight resumed and the answer screen opened.
    /// </summary>
    public async UniTask FightingCheck()
    {
        if (ScenesController.CurrentScreenName == "MainMenu")
        {
            return;
        }

        if (string.IsNullOrEmpty(ScenesController.CurrentScreenName))
        {
            return;
        }

        if (TutorialManager.Instance.IsDoingTutorial())
        {
            return;
        }

        var currentGc = UserManager.Instance.CurrentGc();
        if (currentGc != null)
        {
            if (currentGc.room_id != -1)
            {
                try
                {
                    await ResumeFight();
                    MapMenu.Instance.OnMapBackReceiver();
                    MapMenu.Instance.HideBtnBack();
                    await ScenesController.Instance.SwitchScreen("HexagonMap", "AnswerQuestion", false);
                }
                catch
                {
                    // Any failure while resuming or switching screens abandons the fight on the
                    // server and reloads the map.
                    await DoGiveUp();
                    MapManager.Instance.RefreshMap();
                }
            }
        }
        else
        {
            // FightingCheck throws when there is no current Gc, where IsResumeFight returns false.
            throw new Exception("Current Gc Not Found!");
        }
    }

    public ResumeFight GetResumeFight()
    {
        return _resumeFight;
    }

    public TryAttackResult GetTryAttackResult()
    {
        return _tryAttackResult;
    }

    public AttackResult GetAttackResult()
    {
        return _attackResult;
    }

    public void ResetTryAttackResult()
    {
        _tryAttackResult = null;
    }

    public void ResetAttackResult()
    {
        _attackResult = null;
    }
    
    public bool IsBattleTypeAttack()
    {
        return PreferenceManager.LastBattleType == (int) AttackManager.BattleType.Attack;
    }

    /// <summary>
    /// False when no submit result has been parsed yet.
    /// </summary>
    public bool IsAnswerCorrect()
    {
        return GetAttackResult() != null && GetAttackResult().correct;
    }

    private void ResetResumeFight()
    {
        _resumeFight = null;
    }

    private async UniTask ResumeFight()
    {
        // The same room_id check as FightingCheck, repeated so the method fails with a localized
        // message when there is nothing to resume.
        if (UserManager.Instance.CurrentGc().room_id == -1)
        {
            throw new Exception(I2.Loc.ScriptLocalization.Get("AttackManager/Error/NoNeedToResume"));
        }

        var req = APIRooms.ResumeFight();
        var response = await RequestManager.Instance.DoQueryAsync(req, BestHTTP.HTTPMethods.Post);

        // Fills _resumeFight; on a practice room it leaves the field untouched.
        ParseResumeFight(response);
    }

    private static void EmitMapRefresh()
    {
        // Does nothing when there is no try result, for example after a resume.
        if (_tryAttackResult != null)
        {
            WebSocketCenter.Instance.EmitMapRefresh(_tryAttackResult.AttackX, _tryAttackResult.AttackY);
        }
    }

    /// <summary>
    /// Optional keys fall back to an empty dictionary, an empty list or false, but
    /// "attack_questions" is required and only its first element is used. The question info models
    /// are saved before the support check, so they are already stored when
    /// QTypeNotSupportedException is thrown.
    /// </summary>
    private static List<Question> SaveAttackQuestion(ServerResponse response)
    {
        var jsonData = response.GetJsonData();

        var questionInfo = new Dictionary<string, object>();
        var sponsorImageUrls = new List<object>();
        var isShowSponsorTitle = false;

        if (jsonData.ContainsKey("q_infos"))
        {
            questionInfo = (Dictionary<string, object>)jsonData["q_infos"];
        }
        if (jsonData.ContainsKey("sponsor_image_urls"))
        {
            sponsorImageUrls = (List<object>)jsonData["sponsor_image_urls"];
        }
        if (jsonData.ContainsKey("is_show_sponsor_title"))
        {
            isShowSponsorTitle = Convert.ToBoolean(jsonData["is_show_sponsor_title"]);
        }
        
        var attackQuestions = (Dictionary<string, object>)((List<object>)jsonData["attack_questions"])[0];
        var questions = QuestionManager.Instance.SaveQuestions(attackQuestions, sponsorImageUrls, isShowSponsorTitle);
        
        QuestionManager.Instance.SaveQuestionInfoModels(questionInfo);

        if (!QuestionManager.Instance.IsQuestionInfoModelsSupported(questionInfo))
        {
            throw new QTypeNotSupportedException(I2.Loc.ScriptLocalization.Get("QuestionManager/Error/QTypeNotSupported"));
        }

        return questions;
    }

    /// <summary>
    /// An exam is held as one generated question that carries every question id, so the list
    /// returned always has a single item.
    /// </summary>
    private static List<Question> SaveExamQuestions(ServerResponse response)
    {
        var jsonData = response.GetJsonData();
        var sponsorImageUrls = new List<object>();
        var isShowSponsorTitle = false;

        if (jsonData.ContainsKey("sponsor_image_urls"))
        {
            // A key that is present but null keeps the empty list.
            sponsorImageUrls = (List<object>)jsonData["sponsor_image_urls"] ?? sponsorImageUrls;
        }

        if (jsonData.ContainsKey("is_show_sponsor_title"))
        {
            isShowSponsorTitle = Convert.ToBoolean(jsonData["is_show_sponsor_title"]);
        }
        
        var question = Question.GenerateExamQuestion(sponsorImageUrls, isShowSponsorTitle);
        // mission_mode is 0 unless the response supplies one.
        question.mission_mode = 0;
        if (jsonData.ContainsKey("mission_mode"))
        {
            question.mission_mode = Convert.ToInt32(jsonData["mission_mode"]);
        }

        // Each exam question id goes through Convert.ToInt32, so numeric ids sent as strings are
        // accepted too.
        var qids = ((List<object>)jsonData["attack_questions"]).Select(Convert.ToInt32).ToList();
        QuestionManager.Instance.SaveExamQuestionInfoModels(question, qids);

        var questions = new List<Question>
        {
            question
        };
        
        return questions;
    }

    public void ParseResumeFight(ServerResponse response)
    {
        try
        {
            // All three fields are read before any state changes, so a missing key throws while
            // _resumeFight still holds its previous value.
            var json = response.GetJsonData();
            var remainSeconds = Convert.ToSingle(json["remain_seconds"]);
            var isAttackMonster = Convert.ToBoolean(json["is_attack_monster"]);
            var type = json["type"].ToString();

            if (IsPractice(type))
            {
                // Currently, Practice doesn't need to have resumeFight
                return;
            }

            _resumeFight = new ResumeFight
            {
                RemainSeconds = remainSeconds
            };

            if (IsExam(type))
            {
                _resumeFight.AttackQuestions = SaveExamQuestions(response);
            }
            else
            {
                _resumeFight.AttackQuestions = SaveAttackQuestion(response);
                _resumeFight.IsAttackMonster = isAttackMonster;
            }
        }
        catch (Exception e)
        {
            ErrorManager.Instance.ReportExceptionError(e);
            // Rethrown after reporting, so that FightingCheck's catch gives up the fight.
            throw;
        }
    }

    private static int ParseTryAttackResult(BattleType battleType, ServerResponse response)
    {
        // Quota is checked before the question count, so a response with both problems returns 1.
        // On either early return, only the coordinates set by DoBattle are filled in.
        const int ok = 0;
        const int noQuota = 1;
        const int noEnoughQuestion = 2;

        var jsonData = response.GetJsonData();

        var noQuotaFlag = Convert.ToBoolean(jsonData["is_no_quota"]);
        var isAttackMonster = Convert.ToBoolean(jsonData["is_attack_monster"]);
        var hasEnoughQuestionFlag = Convert.ToBoolean(jsonData["has_enough_question"]);

        if (noQuotaFlag)
        {
            return noQuota;
        }

        if (!hasEnoughQuestionFlag)
        {
            return noEnoughQuestion;
        }

        var remainSeconds = Convert.ToSingle(jsonData["remain_seconds"]);

        _tryAttackResult.BattleType = (int) battleType;
        // 0 is kept when the response has no "org_owner_gc_id".
        _tryAttackResult.OrgOwnerGcId = 0; // set default
        if (jsonData.ContainsKey("org_owner_gc_id"))
        {
            _tryAttackResult.OrgOwnerGcId = Convert.ToInt32(jsonData["org_owner_gc_id"]);
        }
        _tryAttackResult.RemainSeconds = remainSeconds;
        _tryAttackResult.AttackQuestions = SaveAttackQuestion(response);
        _tryAttackResult.IsAttackMonster = isAttackMonster;

        return ok;
    }

    /// <summary>
    /// Builds _attackResult from a submit response. level_up_data, hexagon_owner_changed and
    /// need_update_quota become 0 or false when null, and the optional sections add explosion
    /// hexes, sea-beast targets and damage details.
    /// </summary>
    private static void ParseSubmitResult(BattleType battleType, ServerResponse response)
    {
        var jsonData = response.GetJsonData();
        var levelUpData = jsonData["level_up_data"] == null ? 0 : Convert.ToInt32(jsonData["level_up_data"]);
        var hexagonOwnerChanged = jsonData["hexagon_owner_changed"] != null && Convert.ToBoolean(jsonData["hexagon_owner_changed"]);
        var needUpdateQuota = jsonData["need_update_quota"] != null && Convert.ToBoolean(jsonData["need_update_quota"]);
        var totalDamage = Convert.ToInt32(jsonData["total_damage"]);

        var awardMonster = new Dictionary<string, object>();
        if (jsonData.ContainsKey("award_monster") && jsonData["award_monster"] != null)
        {
            awardMonster = (Dictionary<string, object>)jsonData["award_monster"];
        }

        _attackResult = new AttackResult
        {
            battle_type = (int) battleType,
            correct = Convert.ToInt32(jsonData["correct"]) == 1,
            money = Convert.ToInt32(jsonData["money"]),
            exp = Convert.ToInt32(jsonData["exp"]),
            hexagon_owner_changed = hexagonOwnerChanged,
            need_update_quota = needUpdateQuota,
            has_props = CheckItemReleased(awardMonster),
            total_damage = totalDamage,
            level_up_data = levelUpData
        };

        if (jsonData.ContainsKey("answer_result")
            && jsonData["answer_result"] != null)
        {
            var answerResult = jsonData["answer_result"] as Dictionary<string, object>;
            if (answerResult.ContainsKey("sub_questions"))
            {
                // Sub-question results are appended to the list AttackResult already holds.
                _attackResult.sub_questions.AddRange(answerResult["sub_questions"] as List<object>);
            }
        }

        if (_attackResult.has_props)
        {
            // The monster id is read only when award_monster was non-empty, the same test that set
            // has_props.
            _attackResult.monster_id = Convert.ToInt32(awardMonster["id"]);
        }

        if (_attackResult.battle_type == (int)BattleType.Train && _attackResult.correct)
        {
            var healHexagonData =(List<object>)jsonData["heal_hexagon_data"];
            // Only a correct training answer reads a heal value, taken from index 4 of
            // heal_hexagon_data.
            _attackResult.heal_value = Convert.ToInt32(healHexagonData[4]);
        }

        if (jsonData.ContainsKey("explosion"))
        {
            var explosion = (Dictionary<string, object>)jsonData["explosion"];
            if(explosion["animation_hexs"] != null)
            {
                var animationHexs = (List<object>)explosion["animation_hexs"];
                // Each explosion hex is stored under its index as a string ("0", "1", …) with its
                // x and y converted to floats.
                for(int i = 0; i < animationHexs.Count; i++)
                {
                    var it = (List<object>)animationHexs[i];
                    float x = Convert.ToSingle(it[0].ToString());
                    float y = Convert.ToSingle(it[1].ToString());
                    var pos = new List<float>() { x, y };
                    _attackResult.explosionHexs.Add(i.ToString(), pos);
                }
                
            }
        }
        if (jsonData.ContainsKey("deep_sea_beasts_attack"))
        {
            var deep_sea_beasts_attack = (Dictionary<string, object>)jsonData["deep_sea_beasts_attack"];
            // Only the first entry of "hexs" is used; its third element is a list of [x, y] pairs,
            // and each pair is looked up as a hexagon to be animated from the selected hexagon.
            if (deep_sea_beasts_attack.ContainsKey("hexs") && ((List<object>)deep_sea_beasts_attack["hexs"]).Count > 0)
            {
                _attackResult.landType = "deep_sea_beasts";
                _attackResult.status = "attack";
                _attackResult.effectType = _attackResult.landType + "_attack";
                _attackResult.animationHexagon = HexagonSelectManager.Instance.SelectedHexagon;
                var planResult = (List<object>)((List<object>)deep_sea_beasts_attack["hexs"])[0];
                var plan = (List<object>)planResult[2];
                IEnumerator<object> itor1 = plan.GetEnumerator();
                while (itor1.MoveNext())
                {
                    List<object> hex = ((List<object>)itor1.Current);
                    var x = Convert.ToInt32(hex[0]);
                    var y = Convert.ToInt32(hex[1]);
                    _attackResult.affectedHexagons.Add(HexagonManager.Instance.GetHexagon(new HexCoord(x, y)));
                }
            }
        }
        if (jsonData.ContainsKey("damage_info"))
        {
            var damageInfo = (List<object>)jsonData["damage_info"];
            _attackResult.isCriticalDamage = ParseHasCriticalDamage(damageInfo);
            ParseDamageDetailInfo(damageInfo);
        }
    }

    /// <summary>
    /// Returns true at the first "critical_dmg" entry whose value is above 0; an entry with value 0
    /// does not count, and any entry without "translation_key" or "value" throws.
    /// </summary>
    private static bool ParseHasCriticalDamage(List<object> damageInfo)
    {
        IEnumerator<Dictionary<string, object>> itor = damageInfo.Cast<Dictionary<string, object>>().GetEnumerator();
        while (itor.MoveNext())
        {
            Dictionary<string, object> item = itor.Current;
            var translationKey = item["translation_key"].ToString();
            var value = Convert.ToInt32(item["value"]);

            if (translationKey == "critical_dmg" && value > 0)
            {
                return true;
            }
        }

        return false;
    }

    private static void ParseDamageDetailInfo(List<object> damageInfo)
    {
        // Cleared first, then one translated line is added per entry under "map.damages_details."
        // plus its key, with the value passed in as "number".
        _attackResult.damageDetail.Clear();
        IEnumerator<Dictionary<string, object>> itor = damageInfo.Cast<Dictionary<string, object>>().GetEnumerator();
        while (itor.MoveNext())
        {
            Dictionary<string, object> item = itor.Current;
            string translationKey = item["translation_key"].ToString();
            string value = item["value"].ToString();

            string details = "map.damages_details." + translationKey;
            _attackResult.damageDetail.Add(ServerTranslationManager.Instance.T(details, new Dictionary<string, string>() { { "number", value } }));
        }
    }

    private static bool CheckItemReleased(Dictionary<string, object> awardMonster)
    {
        // A reward is present exactly when the award_monster dictionary has any entries; it stays
        // empty when the key is absent or null.
        return awardMonster.Count > 0;
    }

    private static bool IsExam(string type)
    {
        return type == RoomTypeExamMission;
    }

    private static bool IsPractice(string type)
    {
        return type == RoomTypePractice;
    }

    /*
     * Tutorial
     */
    public void DoAttackTutorial(int x, int y, TutorialAttack tutorialAttack)
    {
        // No request is made: the tutorial's try result is built locally from the tile and the
        // tutorial data, and later steps read it through the same getters.
        _tryAttackResult = TryAttackResult.GetTutorialTryAttackResult(x, y, tutorialAttack);
    }

    public void DoSubmitTutorial(string[] answers)
    {
        // Builds the tutorial's submit result from the answers, leaving the try result and room
        // state as they are.
        _attackResult = AttackResult.GetTutorialAttackResult(answers);
    }
}
