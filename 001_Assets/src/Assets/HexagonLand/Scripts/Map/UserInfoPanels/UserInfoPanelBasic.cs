/*
 * Base slide-down panel that fills stat labels and the avatar from a user's game character. Before
 * slide-in, it shows a loading modal, sets the default avatar, waits one second, then calls the
 * virtual RefreshGcProfile, which subclasses override. The loading modal is hidden in a finally
 * block. The default RefreshGcProfile reads _user.Gc(), so SetUser has to come before the panel
 * slides in.
 */
using System;
using UniRx.Async;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class UserInfoPanelBasic : SlideDownPanel
{
    [FormerlySerializedAs("txtGCID")] public Text txtGcId;
    [FormerlySerializedAs("txtMonmey")] public Text txtMoney;
    public Text txtSolved, txtLands, txtSolvedRank, txtLandsRank, txtLevel;

    public Image imgCharacter;

    protected User _user;
    protected Gamecharacter _gc;
    /// <summary>
    /// Set by UpdateValues from the game character; subclasses read it afterwards.
    /// </summary>
    protected Character character;

    Sprite defaultAvatarSprite;

    public virtual void SetUser(User user)
    {
        _user = user;
    }

    protected override bool IsMapPanel() => true;

    protected override async UniTask BeforePanelSlidedIn()
    {
        try
        {
            Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes, "");

            defaultAvatarSprite = Singleton<CharacterManager>.Instance.GetDefaultCharacterImage();
            imgCharacter.sprite = defaultAvatarSprite;

            await UniTask.Delay(TimeSpan.FromSeconds(1));
            
            // The call is not awaited. An override that awaits internally keeps running after the
            // finally block has already hidden the loading modal.
            RefreshGcProfile();
        }
        finally
        {
            Singleton<ModalFactory>.Instance.HideLoadingModal();
        }
    }

    protected virtual void RefreshGcProfile()
    {
        _gc = _user.Gc();
        UpdateValues();
    }

    /// <summary>
    /// A reopened panel starts from the default image until the next profile loads.
    /// </summary>
    protected override void OnPanelSlidedOut() => imgCharacter.sprite = defaultAvatarSprite;

    /// <summary>
    /// Any exception is swallowed, which leaves whatever sprite was already set.
    /// </summary>
    void RefreshGcAvatarImage()
    {
        try
        {
            var userGc = _gc;
            imgCharacter.sprite =
                userGc.Character() == null
                    ? Singleton<CharacterManager>.Instance.GetDefaultCharacterImage()
                    : Singleton<CharacterManager>.Instance.GetCharacterHexSprite(userGc.Character().key);
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Reads _gc and _user, so both must be assigned first.
    /// </summary>
    protected void UpdateValues()
    {
        var gc = _gc;
        txtGcId.text = _user.nickname;
        txtMoney.text = gc.money.ToString();
        txtSolved.text = gc.problem_solving.ToString();
        txtLands.text = gc.hexagon_occupation.ToString();
        txtLevel.text = gc.level.ToString();
        txtLandsRank.text = gc.GetHexagonRank();
        txtSolvedRank.text = gc.GetQuestionRank();
        RefreshGcAvatarImage();
        character = gc.Character();
    }
}
