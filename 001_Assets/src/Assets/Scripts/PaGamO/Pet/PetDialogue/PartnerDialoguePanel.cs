/*
 * Plays a server-supplied sequence of partner dialogue lines in a panel that slides up from below.
 * ShowDialogues hides the map UI, bypasses input and fetches the lines, then slides the panel in,
 * fades in the character images and shows the first line. Next advances through the lines; Skip,
 * or Next on the last line, runs FinishDialogues, which fades and slides out, restores the UI and
 * input unless told not to, and fires the callbacks. ShowDialoguesAsync wraps this in a task that
 * completes once the panel is hidden. Flags keep a second fetch or a second slide from starting
 * while one is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using BestHTTP;

using DG.Tweening;

using RedBlueGames.Tools.TextTyper;

using UniRx;
using UniRx.Async;

using UnityEngine;
using UnityEngine.UI;

using UObservable = UniRx.Observable;

public class PartnerDialoguePanel : Singleton<PartnerDialoguePanel>
{
    [SerializeField]
    private GameObject panel;
    [SerializeField]
    private GameObject panelDialogue;
    [SerializeField]
    private Image imgCharacterLeft;
    [SerializeField]
    private Image imgCharacterRight;
    [SerializeField]
    private Text textTitle;
    [SerializeField]
    private Text textDialogue;
    [SerializeField]
    private Button btnSkip;
    [SerializeField]
    private Button btnNext;

    [SerializeField]
    private float dialogueShowTime = 0.5f;
    [SerializeField]
    private float characterFadeTime = 0.3f;

    /// <summary>
    /// Run at the start of FinishDialogues, before the panel animates out.
    /// </summary>
    private Action _onDialogueFinished;
    /// <summary>
    /// Run at the end of FinishDialogues, after the panel is hidden; ShowDialoguesAsync completes
    /// its task through this callback.
    /// </summary>
    private Action _onDialogueHidden;
    private List<PartnerDialogue> _currentDialogues;
    private int _currentDialogueIndex;
    /// <summary>
    /// True only while a slide animation runs; MoveDialoguePanel returns without moving while it is
    /// set.
    /// </summary>
    private bool _isDialoguesMoving;
    /// <summary>
    /// True only while ShowDialogues is fetching lines; it is cleared in finally, so it does not
    /// cover the time the lines stay on screen.
    /// </summary>
    private bool _isDialoguesShowing;
    /// <summary>
    /// Set when the slide-in starts and cleared only after the slide-out ends; exposed as
    /// IsDialoguesShowing.
    /// </summary>
    private bool _isDialoguesOpen;
    /// <summary>
    /// When true, FinishDialogues leaves the map UI hidden and input bypassed, so the next dialogue
    /// in a chain starts from that state.
    /// </summary>
    private bool _isSkipHideUi;

    private Vector3 _origPosition;
    private Vector3 _hidePosition;

    private TextTyper _textTyper;

    /// <summary>
    /// The hidden position is captured here and the panel is moved off screen before any dialogue
    /// can slide it.
    /// </summary>
    private void Awake()
    {
        AddListeners();
        InitPosition();
        _textTyper = textDialogue.GetComponent<TextTyper>();
    }

    public bool IsDialoguesShowing => _isDialoguesOpen;

    public UniTask ShowDialoguesAsync(string dialogueType,
        string dialogueNumber = null, bool isSkipHideUi = false)
    {
        var onCompletionSource = new UniTaskCompletionSource();

        ShowDialogues(dialogueType,
            null,
            dialogueNumber,
            () => onCompletionSource.TrySetResult(),
            isSkipHideUi);

        return onCompletionSource.Task;
    }

    public async void ShowDialogues(string dialogueType,
        Action onDialogueFinished,
        string dialogueNumber = null,
        Action onDialogueHidden = null,
        bool isSkipHideUi = false)
    {
        // A call made while lines are still being fetched is ignored.
        if (_isDialoguesShowing)
        {
            return;
        }

        _isDialoguesShowing = true;

        _onDialogueFinished = onDialogueFinished;
        _onDialogueHidden = onDialogueHidden;

        _isSkipHideUi = isSkipHideUi;

        try
        {
            // UI is hidden and input bypassed before the request, so the map cannot be used while
            // waiting.
            ShowHideUi(false);

            InputManager.Instance.IsBypassAllEvent(true);

            var dialogues = await GetPartnerDialogues(dialogueType, dialogueNumber);

            // With no lines, or while the panel is sliding, UI and input are restored at once and
            // both callbacks run here, since FinishDialogues is never reached on this path.
            if (dialogues.Count > 0 && !_isDialoguesMoving)
            {
                ShowDialogues(dialogues);
            }
            else
            {
                InputManager.Instance.IsBypassAllEvent(false);

                ShowHideUi(true);

                onDialogueFinished?.Invoke();
                onDialogueHidden?.Invoke();
            }
        }
        catch (Exception ex)
        {
            // On a failed request, the message is shown and _isSkipHideUi is cleared, so
            // FinishDialogues restores UI and input; HideDialoguePanel returns at once if the
            // panel never opened.
            Debug.LogError(ex);

            ModalFactory.Instance.ShowMessage(ex.Message, TMPro.TextAlignmentOptions.Center);

            _isSkipHideUi = false;

            InputManager.Instance.IsBypassAllEvent(false);

            FinishDialogues();
        }
        finally
        {
            _isDialoguesShowing = false;
        }
    }

    /// <summary>
    /// Switches the map menu and sets the camera lock to one of two values; hiding also closes the
    /// hexagon info panel.
    /// </summary>
    public static void ShowHideUi(bool isVisible)
    {
        MapMenu.Instance.SwitchMenuPanel(isVisible, isVisible);

        if (isVisible)
        {
            CameraView.Instance.Lock(0);
        }
        else
        {
            CameraView.Instance.Lock(7);

            HexagonInfoPanel.Instance.HideHexagonInfoPanel();
        }
    }

    private void AddListeners()
    {
        btnSkip.onClick.AddListener(OnSkipDialogue);
        btnNext.onClick.AddListener(OnNextDialogue);
    }

    /// <summary>
    /// Any "names" block goes to PartnerDialogue.ParseNames before the lines are built; each
    /// "dialogues" entry is turned into a string and parsed by PartnerDialogue. A reply without
    /// "dialogues" yields an empty list, which ShowDialogues treats as nothing to show.
    /// </summary>
    private static async UniTask<List<PartnerDialogue>> GetPartnerDialogues(string dialogueType,
        string dialogueNumber = null)
    {
        var dialogues = new List<PartnerDialogue>();

        var xhr = await RequestManager.Instance.DoQueryAsync(
            APIPartner.Dialogues(dialogueType, dialogueNumber),
            HTTPMethods.Post);

        var result = xhr.GetJsonData();

        if (result.ContainsKey("names"))
        {
            PartnerDialogue.ParseNames((Dictionary<string, object>)result["names"]);
        }

        if (result.ContainsKey("dialogues"))
        {
            dialogues = ((List<object>)result["dialogues"])
                .Select(d => new PartnerDialogue(d.ToString()))
                .ToList();
        }

        return dialogues;
    }

    /// <summary>
    /// The hidden spot is two panel heights straight below the original: with y at 100 and a rect
    /// height of 200, the panel rests at y -300.
    /// </summary>
    private void InitPosition()
    {
        _origPosition = panelDialogue.transform.position;

        _hidePosition = new Vector3(
            _origPosition.x,
            _origPosition.y - panelDialogue.GetComponent<RectTransform>().rect.height * 2f,
            _origPosition.z);

        panelDialogue.transform.position = _hidePosition;
    }

    private async UniTask ShowDialoguePanel()
    {
        if (_isDialoguesOpen)
        {
            return;
        }

        // Set before the await, so a second call during the slide-in returns at once;
        // HideDialoguePanel clears the flag only after its slide ends.
        _isDialoguesOpen = true;

        await MoveDialoguePanel(_hidePosition, _origPosition, dialogueShowTime,
            position => { panelDialogue.transform.position = position; });
    }

    private async UniTask HideDialoguePanel()
    {
        if (!_isDialoguesOpen)
        {
            return;
        }

        await MoveDialoguePanel(_origPosition, _hidePosition, dialogueShowTime,
            position => { panelDialogue.transform.position = position; });

        _isDialoguesOpen = false;
    }

    private async UniTask MoveDialoguePanel(Vector3 startPos,
        Vector3 endPos,
        float durationTime,
        Action<Vector3> update)
    {
        if (_isDialoguesMoving)
        {
            return;
        }

        _isDialoguesMoving = true;

        // AnimateMove feeds interpolated positions to update, which the callers apply to the
        // panel.
        await AnimationUtil.Instance.AnimateMove(startPos, endPos, durationTime, update);

        _isDialoguesMoving = false;
    }

    private async UniTask FadeCharacterImage(float durationTime, bool isFadeIn)
    {
        await EffectUtil.Instance.FadeList(new List<GameObject>
        {
            imgCharacterLeft.gameObject,
            imgCharacterRight.gameObject
        }, durationTime, isFadeIn);
    }

    private void ResetDialoguePanel()
    {
        textTitle.text = string.Empty;
        textDialogue.text = string.Empty;

        imgCharacterLeft.gameObject.SetActive(false);
        imgCharacterRight.gameObject.SetActive(false);
    }

    /// <summary>
    /// Stores the lines and starts at index 0, clears the panel before it slides in and the images
    /// fade in, then shows the first line.
    /// </summary>
    private async void ShowDialogues(List<PartnerDialogue> dialogues)
    {
        if (dialogues.Count == 0)
        {
            return;
        }

        if (_isDialoguesMoving)
        {
            return;
        }

        _currentDialogues = dialogues;
        _currentDialogueIndex = 0;

        panel.SetActive(true);

        ResetDialoguePanel();

        await ShowDialoguePanel();
        await FadeCharacterImage(characterFadeTime, true);

        ShowDialogue(_currentDialogues[_currentDialogueIndex]);
    }

    private void ShowDialogue(PartnerDialogue dialogue)
    {
        // A line with a character shows exactly one side image; a line without one shows neither.
        imgCharacterLeft.gameObject.SetActive(dialogue.HasCharacter && dialogue.IsLeft);
        imgCharacterRight.gameObject.SetActive(dialogue.HasCharacter && !dialogue.IsLeft);

        if (dialogue.HasCharacter)
        {
            var imageName = dialogue.CharacterName;

            // Courses of category 1 try a "_my" sprite first. If no sprite is found in any course,
            // the part of the name before the first underscore plus "_normal" is used, so
            // "cat_happy_my" falls back to "cat_normal".
            if (CourseManager.Instance.CurrentCourse != null
                && CourseManager.Instance.CurrentCourse.category == 1)
            {
                imageName += "_my";
            }

            var sprite = (Sprite)ResourcesManager.Instance.GetResources("Images/Partner/" + imageName, typeof(Sprite));

            if (sprite == null)
            {
                imageName = $"{imageName.Split('_')[0]}_normal";
                sprite = (Sprite)ResourcesManager.Instance.GetResources("Images/Partner/" + imageName, typeof(Sprite));
            }

            if (dialogue.IsLeft)
            {
                imgCharacterLeft.sprite = sprite;
            }
            else
            {
                imgCharacterRight.sprite = sprite;
            }
        }

        textTitle.text = dialogue.Title;

        if (_textTyper != null)
        {
            // The text is cleared and typing starts after a 0.1 second timer; without a TextTyper
            // the whole line appears at once.
            textDialogue.text = string.Empty;

            UObservable.Timer(TimeSpan.FromSeconds(0.1f))
                .Subscribe(s => { _textTyper.TypeText(dialogue.Dialogue); });
        }
        else
        {
            textDialogue.text = dialogue.Dialogue;
        }
    }

    private async void FinishDialogues()
    {
        _onDialogueFinished?.Invoke();

        await UniTask.Delay(TimeSpan.FromSeconds(0.1f), ignoreTimeScale: false,
            delayTiming: PlayerLoopTiming.Update);

        await FadeCharacterImage(characterFadeTime, false);

        // Reset at the end clears the lines and callbacks, so a later Next does nothing and
        // callbacks cannot fire twice.
        ResetDialoguePanel();

        await HideDialoguePanel();

        panel.SetActive(false);

        if (!_isSkipHideUi)
        {
            ShowHideUi(true);
            InputManager.Instance.IsBypassAllEvent(false);
        }

        _onDialogueHidden?.Invoke();

        Reset();
    }

    private void OnSkipDialogue()
    {
        FinishDialogues();
    }

    private void OnNextDialogue()
    {
        if (_currentDialogues == null)
        {
            return;
        }

        // While text is still typing, Next only completes the typing; the following press advances
        // to the next line.
        if (_textTyper != null && _textTyper.IsSkippable())
        {
            _textTyper.Skip();
            return;
        }

        if (_currentDialogueIndex + 1 < _currentDialogues.Count)
        {
            _currentDialogueIndex++;

            ShowDialogue(_currentDialogues[_currentDialogueIndex]);
        }
        else
        {
            FinishDialogues();
        }
    }

    private void Reset()
    {
        _onDialogueFinished = null;
        _onDialogueHidden = null;
        _currentDialogues = null;
        _currentDialogueIndex = 0;
    }
}
