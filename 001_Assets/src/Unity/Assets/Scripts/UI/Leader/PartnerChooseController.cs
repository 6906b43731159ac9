using System;
using System.Collections.Generic;
using DG.Tweening;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class PartnerChooseController : MonoBehaviour
{
    private const float InitAlpha = 0;
    private const float GlowAlpha = 0.5f;
    private const float SelectedAlpha = 1f;

    private const float MoveSecond = 0.5f;
    private const float GlowInterval = 0.4f;

    [SerializeField] private GameObject panel;
    [SerializeField] private GameObject topGroup, middleGroup, bottomGroup;
    [SerializeField] private CommonButton btnConfirm;
    [SerializeField] private PartnerFrame partnerFrameL, partnerFrameR;
    [SerializeField] private FadeIn topFade, midFade;

    /// <summary>
    /// Stays -1 until the final animation ends, then takes the chosen frame's PartnerIndex just
    /// before the callback runs.
    /// </summary>
    private int _currentPartnerIndex = -1;
    /// <summary>
    /// The frame whose selection animation last finished; it is set only at the end of
    /// SelectPartner(PartnerFrame), and ShowFinalPanel reads it as the chosen partner.
    /// </summary>
    private PartnerFrame _previousPartner;
    /// <summary>
    /// While true, SwitchGlowMode keeps alternating the glow; SelectPartner clears it, and the
    /// loop's next tick turns on the confirm button instead.
    /// </summary>
    private bool _glowMode = true; // Variable to control glow
    /// <summary>
    /// 0 glows the left frame and 1 the right; it flips after every glow.
    /// </summary>
    private int _glowOrder;
    private Action<int> _onSelectPartner;
    private bool _isSelectingPartner;

    private static readonly Vector3 ScaleSelected = new Vector3(1.05f, 1.05f, 1.05f);
    private static readonly Vector3 ScaleUnselected = new Vector3(0.85f, 0.85f, 0.85f);

    /// <summary>
    /// Turns the callback-based flow into an awaitable. The chosen frame's PartnerIndex is cast
    /// straight to Partner.Type, so picking the right frame (index 1) yields (Partner.Type)1.
    /// </summary>
    public async UniTask<Partner.Type> SelectPartner(List<Partner> partners)
    {
        var onCompletionSource = new UniTaskCompletionSource<Partner.Type>();
        SelectPartner(partners, (selectedIndex) =>
        {
            // TrySetResult does not throw if the source has already completed.
            onCompletionSource.TrySetResult((Partner.Type)selectedIndex);
        });
        return await onCompletionSource.Task;
    }

    private void SelectPartner(List<Partner> partners, Action<int> onSelectPartner)
    {
        // Setup must come before the intro animation, because ShowUpPanel assumes the panel is
        // active and the confirm button is disabled.
        InitializePartnerPanel(partners, onSelectPartner);
        ShowUpPanel();
    }

    private void ResetUiPanel()
    {
        partnerFrameL.Reset();
        partnerFrameR.Reset();

        middleGroup.SetActive(false);
        panel.SetActive(false);
    }

    private void InitializePartnerPanel(List<Partner> partners, Action<int> onSelectPartner)
    {
        // Clears the previous result so nothing left from an earlier run is reported.
        _currentPartnerIndex = -1;
        _onSelectPartner = onSelectPartner;

        panel.SetActive(true);
        // All buttons are turned off, waiting to select the partner.
        SwitchButton(false);

        // Both the bright and the dark button of a frame call the same handler, so the frame can
        // be picked whichever button is visible.
        partnerFrameL.PartnerBtn.onClick.AddListener(() => SelectPartner(partnerFrameL));
        partnerFrameL.PartnerDarkBtn.onClick.AddListener(() => SelectPartner(partnerFrameL));
        partnerFrameR.PartnerBtn.onClick.AddListener(() => SelectPartner(partnerFrameR));
        partnerFrameR.PartnerDarkBtn.onClick.AddListener(() => SelectPartner(partnerFrameR));

        // Index 0 feeds the left frame and index 1 the right, so the list needs at least two
        // entries.
        partnerFrameL.PartnerName.text = Singleton<ServerTranslationManager>.Instance.T(partners[0].TranslationKey);
        partnerFrameR.PartnerName.text = Singleton<ServerTranslationManager>.Instance.T(partners[1].TranslationKey);

        // A duration of 0 sets the alpha at once. The final true makes the fade ignore
        // Time.timeScale.
        partnerFrameL.GlowFrame.GetComponent<Image>().CrossFadeAlpha(InitAlpha, 0, true);
        partnerFrameR.GlowFrame.GetComponent<Image>().CrossFadeAlpha(InitAlpha, 0, true);
        partnerFrameL.finalSelectedObject.GetComponent<Image>().CrossFadeAlpha(InitAlpha, 0, true);
        partnerFrameR.finalSelectedObject.GetComponent<Image>().CrossFadeAlpha(InitAlpha, 0, true);
    }

    private void SwitchButton(bool isSwitchOn)
    {
        var state = isSwitchOn
            ? CommonButton.ButtonState.Interactable
            : CommonButton.ButtonState.Inactive;
        // When switching off, the state is set and the method returns before registering any
        // click, so Confirm can only be wired when the button is enabled.
        btnConfirm.SetButtonState(state);
        if (!isSwitchOn)
            return;

        btnConfirm.AddClick(Confirm, true);
    }

    private async void ShowUpPanel()
    {
        // The top and bottom groups slide in together. The 0.4 s wait that follows is shorter than
        // their 0.5 s move, so the choose text appears while they are still moving.
        MoveTopPanel(true);
        MoveBottomPanel(true);
        await UniTask.Delay(TimeSpan.FromSeconds(GlowInterval));
        transform.Find("Panel/TopGroup/ChooseText").gameObject.SetActive(true);
        topFade.StartFade(GlowInterval, true);
        middleGroup.SetActive(true);
        // From() animates from zero to the frame's current scale, so the frames pop in with a
        // bounce instead of shrinking away.
        ScaleRectTransform(partnerFrameL.transform, Vector3.zero, Ease.OutBounce, 1f, false);
        ScaleRectTransform(partnerFrameR.transform, Vector3.zero, Ease.OutBounce, 1f, false);
        // Waits 1.5 s, longer than the 1 s bounce, so the glow starts only after the frames have
        // settled.
        await UniTask.Delay(TimeSpan.FromSeconds(1.5));
        SwitchGlowMode();
    }

    private async void SwitchGlowMode()
    {
        if (!_glowMode)
        {
            // The confirm button is enabled only on the first loop tick after a selection, so it
            // can lag a click by up to about 0.7 s.
            SwitchButton(true);
            return;
        }

        var actor = _glowOrder == 0 ? partnerFrameL.GlowFrame : partnerFrameR.GlowFrame;
        // One cycle fades in over 0.25 s, holds 0.3 s, fades out, flips the side, then reschedules
        // itself 0.4 s later through Invoke by method name.
        actor.GetComponent<Image>().CrossFadeAlpha(GlowAlpha, 0.25f, true);
        await UniTask.Delay(TimeSpan.FromSeconds(GlowInterval - 0.1f));
        actor.GetComponent<Image>().CrossFadeAlpha(InitAlpha, 0.25f, true);
        _glowOrder = (_glowOrder == 0) ? 1 : 0;
        Invoke(nameof(SwitchGlowMode), GlowInterval);
    }

    private void MoveTopPanel(bool isMoveIntoScene)
    {
        var rect = topGroup.GetComponent<RectTransform>();
        // With anchored Y driven to 0, pivot 1 aligns the group's top edge with its anchor when it
        // enters, and pivot 0 moves it the other way when it leaves; MoveBottomPanel mirrors this.
        var endPivotY = isMoveIntoScene ? 1f : 0f;
        var ease = isMoveIntoScene ? Ease.InCirc : Ease.Linear;
        MoveEdgeRectTransform(rect, endPivotY, ease, MoveSecond);
    }

    private void MoveBottomPanel(bool isMoveIntoScene)
    {
        var rect = bottomGroup.GetComponent<RectTransform>();
        var endPivotY = isMoveIntoScene ? 0f : 1f;
        var ease = isMoveIntoScene ? Ease.InCirc : Ease.Linear;
        MoveEdgeRectTransform(rect, endPivotY, ease, MoveSecond);
    }

    private static async void MoveEdgeRectTransform(RectTransform rect, float endPivotY, Ease ease, float moveTime)
    {
        // Join runs the pivot and position tweens in parallel, and awaiting the sequence waits for
        // both to finish.
        await DOTween.Sequence()
            .Join(rect.DOPivotY(endPivotY, moveTime).SetEase(ease))
            .Join(rect.DOAnchorPosY(0, moveTime).SetEase(ease));
    }

    private static async void ScaleRectTransform(Transform rect, Vector3 scale, Ease ease, float scaleTime, bool isScaleTo)
    {
        if (isScaleTo)
        {
            await rect.DOScale(scale, scaleTime).SetEase(ease);
        }
        else
        {
            await rect.DOScale(scale, scaleTime).SetEase(ease).From();
        }
    }

    private async void SelectPartner(PartnerFrame partner)
    {
        // Ignores clicks while an animation is running and clicks on the frame that is already
        // selected.
        if (_isSelectingPartner || partner == _previousPartner)
            return;
        _isSelectingPartner = true;
        
        var other = (partner.PartnerIndex == 0) ? partnerFrameR : partnerFrameL;
        _glowMode = false;
        partner.GlowFrame.GetComponent<Image>().CrossFadeAlpha(SelectedAlpha, 0, true);
        other.GlowFrame.GetComponent<Image>().CrossFadeAlpha(InitAlpha, 0, true);
        partner.PartnerBtn.gameObject.SetActive(true);
        partner.PartnerDarkBtn.gameObject.SetActive(false);
        other.PartnerBtn.gameObject.SetActive(false);
        other.PartnerDarkBtn.gameObject.SetActive(true);
        ScaleRectTransform(partner.Actor.transform, ScaleSelected, Ease.InOutBack, 0.35f, true);
        // DOLocalMoveX sets an absolute local X, so the left frame (index 0) goes to 35 and the
        // right frame to -35.
        var moveX = (partner.PartnerIndex == 0) ? 35 : -35;
        partner.transform.DOLocalMoveX(moveX, 0.35f).SetEase(Ease.Linear);
        ScaleRectTransform(other.Actor.transform, ScaleUnselected, Ease.InOutBack, 0.35f, true);
        // When the choice switches sides, the frame that was selected before is now `other` and
        // goes back to X 0. On the first selection no frame has moved yet.
        if (_previousPartner != null && _previousPartner.PartnerIndex != partner.PartnerIndex)
        {
            other.transform.DOLocalMoveX(0, 0.35f).SetEase(Ease.Linear);
        }
        other.SelectedTip.SetActive(false);
        // The other frame's tip is hidden at once. After 0.1 s the new tip appears and pops in
        // from zero scale.
        await UniTask.Delay(TimeSpan.FromSeconds(0.1f));
        partner.SelectedTip.SetActive(true);
        ScaleRectTransform(partner.SelectedTip.transform, Vector3.zero, Ease.OutBack, 0.45f, false);
        // The lock stays on for another 0.5 s, and only then is the frame recorded as the
        // selection.
        await UniTask.Delay(TimeSpan.FromSeconds(0.5));
        _isSelectingPartner = false;
        _previousPartner = partner;
    }

    private void Confirm()
    {
        ShowFinalPanel();
    }

    private async void ShowFinalPanel()
    {
        // Waits for any selection animation still running, so _previousPartner holds the last
        // clicked frame.
        await UniTask.WaitUntil(() => !_isSelectingPartner);
        MoveBottomPanel(false);
        topFade.StartFade(0.5f, false);
        midFade.StartFade(0.5f, false);
        // The frame that was not chosen slides off to ±500, while the chosen one moves to ±180 on
        // its own side.
        var move = (_previousPartner.PartnerIndex == 0) ? partnerFrameR : partnerFrameL;
        var moveX = (move.PartnerIndex == 0) ? -500 : 500;
        move.transform.DOLocalMoveX(moveX, 0.3f).SetEase(Ease.Linear);
        moveX = (_previousPartner.PartnerIndex == 0) ? 180 : -180;
        _previousPartner.transform.DOLocalMoveX(moveX, 0.3f).SetEase(Ease.Linear);
        await UniTask.Delay(TimeSpan.FromSeconds(1f));
        // Shows the chosen frame's final image and fades it in, then fades it out 2 s later before
        // the top group leaves.
        var finalPartnerImage = _previousPartner.finalSelectedObject.GetComponent<Image>();
        finalPartnerImage.gameObject.SetActive(true);
        finalPartnerImage.CrossFadeAlpha(SelectedAlpha, 0.3f, true);
        _previousPartner.gameObject.GetComponent<FadeIn>().StartFade(0.3f, false);
        await UniTask.Delay(TimeSpan.FromSeconds(2f));
        finalPartnerImage.CrossFadeAlpha(InitAlpha, 0.5f, true);
        MoveTopPanel(false);
        await UniTask.Delay(TimeSpan.FromSeconds(0.5));
        ResetUiPanel();
        _currentPartnerIndex = _previousPartner.PartnerIndex;
        // The callback is cleared after its single call, and the whole object is destroyed after
        // it, so each instance reports only one choice.
        _onSelectPartner?.Invoke(_currentPartnerIndex);
        _onSelectPartner = null;
        // Remove instance to save performance
        Destroy(gameObject);
    }
}
