/*
 * Shows a randomly chosen localized tip, with its title, body and matching picture, and switches
 * to another one every SwitchTipsSeconds while the component stays active. Start first fills the
 * tips table from localization keys. It then starts a self-repeating timer loop that picks a tip
 * index, sets both texts and activates the tipImageGroup child with the same index. For two kinds
 * of tip, a random character's hex sprite is also placed into that child's "avatar" image. The
 * layout groups are switched off for one frame and back on so they lay out the new content.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class GameTips : MonoBehaviour 
{
    public Text textModalTitle;
    public Text textTipsContent; 
    public GameObject tipImageGroup;
    public VerticalLayoutGroup tipImageLayoutGroup;
    public VerticalLayoutGroup tipsContentGroup;
    /// <summary>
    /// Bounds both the keys PrepareTips creates (0..7) and the exclusive upper limit of
    /// Random.Range, so tips[tipIndex] always finds its key.
    /// </summary>
    private const int TipsCount = 8;
    private const float SwitchTipsSeconds = 10f;

    /// <summary>
    /// Keyed by zero-based tip index; each inner dictionary holds the "title", "content" and
    /// "image" strings for one tip.
    /// </summary>
    readonly Dictionary<int, Dictionary<string, string>> tips = new Dictionary<int, Dictionary<string, string>>();

    void Start() {
        // Must run before ShowTipsPeriodically, whose first pass reads the table synchronously,
        // before its first await.
        PrepareTips();
        ShowTipsPeriodically();
        InitLayoutGroup();
    }

    /// <summary>
    /// Re-enabling the groups one frame later makes Unity rebuild their layout after the first
    /// tip's text and image are already set.
    /// </summary>
    private async void InitLayoutGroup() {
        tipImageLayoutGroup.enabled = false;
        tipsContentGroup.enabled = false;
        await UniRx.Async.UniTask.DelayFrame(1);
        tipImageLayoutGroup.enabled = true;
        tipsContentGroup.enabled = true;
    }

    /// <summary>
    /// Each pass shows a tip, waits 10 seconds and calls itself again. The loop ends the first time
    /// the component is inactive or disabled, and only Start begins it.
    /// </summary>
    private async UniRx.Async.UniTask ShowTipsPeriodically() {
        if (isActiveAndEnabled) {
            ShowTipsRandomly();
        }
        else {
            return;
        }

        await UniRx.Async.UniTask.Delay(System.TimeSpan.FromSeconds(SwitchTipsSeconds));
        await ShowTipsPeriodically();
        
    }

    private void ShowTipsRandomly() {
        int tipIndex = Random.Range(0, TipsCount); //A規則 每種tips隨機抽一個
        var tip = tips[tipIndex];
        textModalTitle.text = tip["title"];
        textTipsContent.text = tip["content"];

        // Child i of tipImageGroup is the picture for tip i, so exactly the child whose index
        // matches is shown and every other child is hidden.
        var tipImages = tipImageGroup.GetAllChild();
        for (var i = 0; i < tipImages.Count; i++) {
            if (i == tipIndex) {
                SetSpecialTipCharacterSprite(i, tipImages[i]);
                tipImages[i].SetActive(true);

            }
            else {
                tipImages[i].SetActive(false);
            }
        }
    }

    private void SetSpecialTipCharacterSprite(int tipIndex, GameObject tipObj) {
        if (tipIndex == (int)GameTipsEnum.DefenceSystem || tipIndex == (int)GameTipsEnum.CharacterAttributes) {
            var charas = Singleton<CharacterManager>.Instance.GetCharacters();
            var defenderChara = charas[Random.Range(0, charas.Count)];
            var charaSprite = Singleton<CharacterManager>.Instance.GetCharacterHexSprite(defenderChara.key);
            if (tipObj.FindChild("avatar") != null) {
                tipObj.FindChild("avatar").GetComponent<Image>().sprite = charaSprite;
            }
        }
    }

    private void PrepareTips() {
        for (int i = 0; i < TipsCount; i++) {
            // Localization keys are one-based, so index 0 reads "GameTips/Tips1/Title" and
            // "GameTips/Tips1/Content".
            tips.Add(i, new Dictionary<string, string>
            {
                {"title", I2.Loc.ScriptLocalization.Get($"GameTips/Tips{(i + 1).ToString()}/Title")},
                {"content", I2.Loc.ScriptLocalization.Get($"GameTips/Tips{(i + 1).ToString()}/Content")},
                {"image",   $"tip_{(i + 1).ToString()}" }
            });
        }
    }
}
