/*
 * Drives one popup panel that can serve as a tip, reward tip, fading message, confirm dialog
 * (optionally with an "understood" toggle), error dialog with retry, or loading screen. The text
 * dialogs all start with PrepareForShow, which makes the panel and buttons visible, strips earlier
 * button listeners and sets the message. The caller-specific listeners are added after that, so
 * listeners from an earlier use do not carry over. Every close path ends in CloseModal, which
 * hides modalPanelObject, by default after a 0.1 s delay. Shared state is _messageSequence, which
 * tracks a running message fade, and _errorRetryActions, which collects retry callbacks across
 * repeated error shows.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.CustomPlugins.Async;
using I2.Loc;
using TMPro;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Modal : MonoBehaviour
{
    /// <summary>
    /// Each value's EnumDataList attribute holds two localization keys. Index 0 is the positive
    /// button's default label and index 1 the negative one; ShowConfirm reads them only when no
    /// button text is passed. YesNo and LeftRight use the same pair.
    /// </summary>
    public enum ConfirmType
    {
        [EnumDataList("Global/True", "Global/False")]
        TrueFalse,

        [EnumDataList("Global/Confirm", "Global/Cancel")]
        YesNo,

        [EnumDataList("Global/Confirm", "Global/Cancel")]
        LeftRight
    }

    private const float MessageShowSecond = 2f;

    /// <summary>
    /// Retry callbacks pile up across ShowError calls. The positive button runs all of them
    /// together, and either button empties the list.
    /// </summary>
    private readonly List<UnityAction> _errorRetryActions = new List<UnityAction>();
    public TMP_Text message;
    public TMP_TextLink textLink;
    public Button btnPositive;
    public Button btnNegative;
    public GameObject modalPanelObject;
    public Button btnBackground;
    public PropImage modalImage;
    public TMP_Text rewardMessage;

    #region 理解了確認項目

    public GameObject blockUnderstood;
    public Toggle toggleUnderstood;
    public Text textUnderstood;

    #endregion

    #region AppInfo

    public Text txtAccount;
    public Text txtGc;
    public Text txtCourse;
    public Text txtTimestamp;
    public Text txtVersion;

    #endregion

    /// <summary>
    /// Set while a ShowMessage fade is in progress. It is reset to null when that await finishes or
    /// when the background is clicked.
    /// </summary>
    private Sequence _messageSequence;

    /// <summary>
    /// Range handed to LoadingProgress whenever the progress modal is reset.
    /// </summary>
    private const float DefaultMinProgress = 0f;
    private const float DefaultMaxProgress = 100f;

    private void OnEnable()
    {
        AddListeners();
    }

    private void OnDisable()
    {
        RemoveListeners();
    }

    public TMP_Text GetTextMessage()
    {
        return message;
    }

    /// <summary>
    /// The caller's action is added before the close listener, so it runs first on click. A null
    /// btnText falls back to the localized "Global/OK". ExtractUserInfo then fills whichever
    /// app-info fields are assigned.
    /// </summary>
    public void ShowTip(string msg, UnityAction action = null, string btnText = null, TextAlignmentOptions textAlignment = TextAlignmentOptions.TopLeft)
    {
        PrepareForShow(msg, textAlignment);
        if (action != null)
        {
            btnPositive.onClick.AddListener(action);
        }

        btnPositive.GetComponentInChildren<TMP_Text>().text = btnText ?? ScriptLocalization.Get("Global/OK");
        
        btnPositive.onClick.AddListener(() =>
        {
            CloseModal();
        });
        ExtractUserInfo();
    }

    /// <summary>
    /// The monster's translated name becomes the main message and getRewardText goes to the
    /// separate reward line. The prop image is set only when modalImage is assigned, after the
    /// buttons are already wired.
    /// </summary>
    public void ShowRewardTip(Monster reward, string getRewardText, UnityAction action = null, string btnText = null, TextAlignmentOptions textAlignment = TextAlignmentOptions.TopLeft)
    {
        PrepareForShow(reward.GetTranslatedName(), textAlignment);
        rewardMessage.text = getRewardText;
        btnPositive.GetComponentInChildren<TMP_Text>().text = btnText ?? ScriptLocalization.Get("Global/OK");
        if (action != null)
        {
            btnPositive.onClick.AddListener(action);
        }

        btnPositive.onClick.AddListener(() =>
        {
            CloseModal();
        });
        if (modalImage == null)
        {
            return;
        }

        modalImage.SetPropImageData(Singleton<PropsManager>.Instance.GetPropImageData(reward.id, false));
    }

    /// <summary>
    /// On the first call it builds and awaits a fade sequence of 0.5 s in, 2 s hold and 0.5 s out.
    /// When the await finishes, the field is cleared and the panel is closed with the default
    /// delay.
    /// </summary>
    public async void ShowMessage(string msg, TextAlignmentOptions alignment)
    {
        PrepareForShow(msg, alignment);
        if (_messageSequence == null)
        {
            _messageSequence = FadeMessage(0.5f, MessageShowSecond);
            await _messageSequence;
        }
        else
        {
            _messageSequence.AppendInterval(MessageShowSecond);
            await _messageSequence;
        }
        _messageSequence = null;
        CloseModal();
    }

    /// <summary>
    /// Zero-length fades first force the panel background (the first child of modalPanelObject) and
    /// the text to transparent. Both then fade in together, hold and fade out together. With fade
    /// 0.5 and show 2 the timeline is 0–0.5 s in, 0.5–2.5 s hold, 2.5–3 s out. A null panel yields
    /// an empty sequence.
    /// </summary>
    private Sequence FadeMessage(float fadeDurationSeconds, float showDurationSeconds)
    {
        Sequence sequence = DOTween.Sequence();
        if (modalPanelObject == null)
        {
            return sequence;
        }
        Image modalBackgroundImage = modalPanelObject.transform.GetChild(0).GetComponent<Image>();
        return sequence
				.Append(modalBackgroundImage.DOFade(0f, 0f))
				.Join(message.DOFade(0f, 0f))
				.Append(modalBackgroundImage.DOFade(1f, fadeDurationSeconds).SetEase(Ease.OutExpo))
				.Join(message.DOFade(1f, fadeDurationSeconds).SetEase(Ease.OutExpo))
				.AppendInterval(showDurationSeconds)
				.Append(modalBackgroundImage.DOFade(0f, fadeDurationSeconds).SetEase(Ease.OutExpo))
				.Join(message.DOFade(0f, fadeDurationSeconds).SetEase(Ease.OutExpo));
    }

    /// <summary>
    /// The understood block is hidden for this plain variant. Labels fall back to the type's
    /// localized pair. Auto-close listeners are added after the caller's actions, so the action
    /// runs before the close is scheduled.
    /// </summary>
    public void ShowConfirm(ConfirmType type, string msg, UnityAction positiveAction, UnityAction negativeAction, string positiveText, string negativeText, TextAlignmentOptions alignment, bool isPositiveAutoClose, bool isNegativeAutoClose)
    {
        PrepareForShow(msg, alignment);
        blockUnderstood.SetActive(false);
        if (positiveAction != null)
        {
            btnPositive.onClick.RemoveAllListeners();
            btnPositive.onClick.AddListener(positiveAction);
        }

        if (negativeAction != null)
        {
            btnNegative.onClick.RemoveAllListeners();
            btnNegative.onClick.AddListener(negativeAction);
        }

        btnPositive.GetComponentInChildren<TMP_Text>().text = positiveText ?? ScriptLocalization.Get(type.GetEnumDataList(0));
        btnNegative.GetComponentInChildren<TMP_Text>().text = negativeText ?? ScriptLocalization.Get(type.GetEnumDataList(1));

        if (isPositiveAutoClose)
        {
            btnPositive.onClick.AddListener(() => { CloseModal(); });
        }

        if (isNegativeAutoClose && btnNegative != null)
        {
            btnNegative.onClick.AddListener(() => { CloseModal(); });
        }
    }

    /// <summary>
    /// The toggle is reset to off on each show. Each button's callback receives the toggle state
    /// read at click time, not at show time.
    /// </summary>
    public void ShowConfirmWithUnderstoodCheck(ConfirmType type, string msg, UnityAction<bool> positiveAction, UnityAction<bool> negativeAction, string positiveText, string negativeText, TextAlignmentOptions alignment, bool isPositiveAutoClose, bool isNegativeAutoClose)
    {
        PrepareForShow(msg, alignment);
        blockUnderstood.SetActive(true);
        toggleUnderstood.isOn = false;
        if (positiveAction != null)
        {
            btnPositive.onClick.RemoveAllListeners();
            btnPositive.onClick.AddListener(() => { positiveAction.Invoke(toggleUnderstood.isOn); });
        }

        if (negativeAction != null)
        {
            btnNegative.onClick.RemoveAllListeners();
            btnNegative.onClick.AddListener(() => { negativeAction.Invoke(toggleUnderstood.isOn); });
        }

        btnPositive.GetComponentInChildren<TMP_Text>().text = positiveText ?? ScriptLocalization.Get(type.GetEnumDataList(0));
        btnNegative.GetComponentInChildren<TMP_Text>().text = negativeText ?? ScriptLocalization.Get(type.GetEnumDataList(1));

        if (isPositiveAutoClose)
        {
            btnPositive.onClick.AddListener(() => { CloseModal(); });
        }

        if (isNegativeAutoClose && btnNegative != null)
        {
            btnNegative.onClick.AddListener(() => { CloseModal(); });
        }
    }

    /// <summary>
    /// The negative button gets two listeners: GameController.ForceQuitGame, then one that clears
    /// pending retries and closes. The positive button runs every collected retry, including ones
    /// from earlier calls, then closes. With a null retryAction it only closes.
    /// </summary>
    public void ShowError(string msg, UnityAction retryAction, TextAlignmentOptions alignment)
    {
        PrepareForShow(msg, alignment);
        btnNegative.onClick.AddListener(() => { GameController.ForceQuitGame(); });
        if (retryAction != null)
        {
            _errorRetryActions.Add(retryAction);
            btnPositive.onClick.AddListener(() =>
            {
                ExecuteRetryActions();
            });
        }

        btnPositive.onClick.AddListener(() => { CloseModal(); });
        if (btnNegative != null)
        {
            btnNegative.onClick.AddListener(() =>
            {
                _errorRetryActions.Clear();
                CloseModal();
            });
        }
    }

    /// <summary>
    /// Actions run in the order they were added, and the list is emptied afterward.
    /// </summary>
    private void ExecuteRetryActions()
    {
        foreach(var action in _errorRetryActions)
        {
            action();
        }
        _errorRetryActions.Clear();
    }

    
    /// <summary>
    /// Looks up the child "ModalBackground" by name and returns without showing anything if it is
    /// absent. hasBackground picks between two background colors. The "ImgLoading" child becomes a
    /// radial fill: with HasProgress.Yes and progress 0.4 it fills 40% of the circle, otherwise it
    /// stays full at 1.
    /// </summary>
    public void ShowLoadingModal(ModalFactory.HasBackground hasBackground = ModalFactory.HasBackground.Yes, ModalFactory.HasProgress hasProgress = ModalFactory.HasProgress.No, float progress = 1)
    {
        Transform modalBackground = transform.Find("ModalBackground");
        if (modalBackground == null)
        {
            return;
        }
        modalBackground.GetComponent<Image>().color = hasBackground == ModalFactory.HasBackground.Yes ? new Color(0, 0, 0, 255) : new Color(255, 255, 255, 0);
        Transform imgLoading = modalBackground.Find("ImgLoading");
        if (imgLoading != null)
        {
            var radialImage = imgLoading.GetComponent<Image>();
            radialImage.type = Image.Type.Filled;
            radialImage.fillMethod = Image.FillMethod.Radial360;
            radialImage.fillAmount = hasProgress == ModalFactory.HasProgress.Yes ? progress : 1f;
        }
        SetAllChildrenVisible();
    }

    public void HideLoadingModal()
    {
        CloseModal(false);
    }

    /// <summary>
    /// Resets the bar to 0–100 with empty texts before handing back the LoadingProgress on this
    /// GameObject, so the caller starts from a clean state.
    /// </summary>
    public LoadingProgress ShowLoadingProgressModal()
    {
        SetAllChildrenVisible();
        ResetLoadingProgressModal();
        return GetComponent<LoadingProgress>();
    }

    /// <summary>
    /// Closes without the 0.1 s delay.
    /// </summary>
    public void HideLoadingProgressModal(bool isNeedToResetProgressBar = true)
    {
        if (isNeedToResetProgressBar)
            ResetLoadingProgressModal();
        CloseModal(false);
    }

    private void ResetLoadingProgressModal()
    {
        var loadingProgress = GetComponent<LoadingProgress>();
        loadingProgress.SetLoadingText("");
        loadingProgress.InitProgress(DefaultMinProgress, DefaultMaxProgress, "");
    }

    public void Show()
    {
        SetAllChildrenVisible();
    }

    public void Close(bool isDelay = true)
    {
        CloseModal(isDelay);
    }

    /// <summary>
    /// The link listener is removed before it is added so repeated OnEnable calls do not register
    /// it twice. RemoveListeners detaches only the background listener.
    /// </summary>
    private void AddListeners()
    {
        if (btnBackground != null)
            btnBackground.onClick.AddListener(CloseMessageModal);
        if (textLink != null)
        {
            textLink.onAnchorClick.RemoveListener(OnLinkClicked);
            textLink.onAnchorClick.AddListener(OnLinkClicked);
        }
    }

    private void RemoveListeners()
    {
        if (btnBackground != null)
            btnBackground.onClick.RemoveListener(CloseMessageModal);
    }

    /// <summary>
    /// A background click kills any running message fade and clears the field, so the next
    /// ShowMessage builds a fresh sequence.
    /// </summary>
    private void CloseMessageModal()
    {
        _messageSequence?.Kill();
        _messageSequence = null;
        CloseModal();
    }

    /// <summary>
    /// async void, so control returns to the caller at the await. Listener clearing and text setup
    /// therefore finish before the caller wires its own listeners. Inside a ScrollRect, the text's
    /// bottom offset is first matched to the scroll rect's. After one 0.1 s wait on the Update
    /// loop, ForceScrollViewToTop resizes the text from its preferredHeight.
    /// </summary>
    private async void PrepareForShow(string msg, TextAlignmentOptions textAlignment)
    {
        SetAllChildrenVisible();
        if (btnPositive != null)
            btnPositive.onClick.RemoveAllListeners();
        if (btnNegative != null)
            btnNegative.onClick.RemoveAllListeners();

        var scrollRect = message.GetComponentInParent<ScrollRect>();
        message.alignment = textAlignment;
        message.text = msg;
        if (scrollRect == null)
        {
            return;
        }

        // Set the offsetMin when TMP overflow
        RectTransform rectTransformMessage = message.rectTransform;
        rectTransformMessage.offsetMin = new Vector2(rectTransformMessage.offsetMin.x, ((RectTransform)scrollRect.transform).offsetMin.y);
        await UniTask.Delay(TimeSpan.FromSeconds(0.1f), false, PlayerLoopTiming.Update);
        ForceScrollViewToTop();
    }

    /// <summary>
    /// For example, with preferredHeight 600 the bottom edge sits 600 below its anchor and the top
    /// edge sits on its anchor. The text's full height then extends downward from the top.
    /// </summary>
    private void ForceScrollViewToTop()
    {
        RectTransform rectTransformMessage = message.rectTransform;
        rectTransformMessage.offsetMin = new Vector2(rectTransformMessage.offsetMin.x, -message.preferredHeight);
        rectTransformMessage.offsetMax = new Vector2(rectTransformMessage.offsetMax.x, 0);
    }

    /// <summary>
    /// Enables the message and buttons when they are assigned, then the panel itself.
    /// </summary>
    private void SetAllChildrenVisible()
    {
        if (message != null)
            message.gameObject.SetActive(true);
        if (btnPositive != null)
            btnPositive.gameObject.SetActive(true);
        if (btnNegative != null)
            btnNegative.gameObject.SetActive(true);
        modalPanelObject.SetActive(true);
    }

    /// <summary>
    /// The panel is checked again after the delay because a Unity object can be destroyed while
    /// waiting. Callers are not made to wait, since the method is async void.
    /// </summary>
    private async void CloseModal(bool isDelay = true)
    {
        if (modalPanelObject == null)
        {
            return;
        }
        if (isDelay)
        {
            await UniTask.Delay(TimeSpan.FromSeconds(0.1f), false, PlayerLoopTiming.Update);
        }

        if (modalPanelObject != null)
        {
            modalPanelObject.SetActive(false);
        }
    }

    /// <summary>
    /// Each field is written only when both its data source and its Text component exist; otherwise
    /// it keeps its previous text. A game character without a Character shows "gc id: " plus its
    /// id. The timestamp uses local time.
    /// </summary>
    private void ExtractUserInfo()
    {
        if (UserManager.Instance != null)
        {
            User currentUser = UserManager.Instance.currentUser;
            if (currentUser != null && txtAccount != null)
            {
                txtAccount.text = currentUser.account + "(" + currentUser.id + ")";
            }

            Gamecharacter currentGc = UserManager.Instance.CurrentGc();
            if (currentGc != null && txtGc != null)
            {
                txtGc.text = currentGc.Character() != null ? (currentGc.Character().name + "(" + currentGc.id + ")") : ("gc id: " + currentGc.id);
            }
        }

        if (CourseManager.Instance != null)
        {
            Course currentCourse = CourseManager.Instance.CurrentCourse;
            if (currentCourse != null && txtCourse != null)
            {
                txtCourse.text = currentCourse.course_name + "(" + currentCourse.id + ")";
            }
        }

        if (txtTimestamp != null)
        {
            txtTimestamp.text = DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss");
        }

        if (txtVersion != null)
        {
            txtVersion.text = CommonUtil.GetVersion();
        }
    }

    /// <summary>
    /// The clicked anchor's href is passed straight to Application.OpenURL.
    /// </summary>
    void OnLinkClicked(string href)
    {
        Application.OpenURL(href);
    }
}
