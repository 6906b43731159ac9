/*
 * A hint modal with three buttons. Tapping the background only hides it. Confirm hides it and
 * raises HintConfirmed, and Train hides it and raises HintTrained. Callers subscribe to these two
 * UnityEvents instead of to the buttons. Visibility is simply whether the GameObject is active.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ModalTrainHint : MonoBehaviour
{
    [SerializeField] private Button btnBackground;
    [SerializeField] private Button btnConfirm;
    [SerializeField] private Button btnTrain;

    [SuppressMessage("ReSharper", "ClassCanBeSealed.Local")]
    public class HintConfirmedEvent : UnityEvent
    {
    }

    [SuppressMessage("ReSharper", "ClassCanBeSealed.Local")]
    public class HintTrainedEvent : UnityEvent
    {
    }

    public HintConfirmedEvent HintConfirmed { get; } = new HintConfirmedEvent();
    public HintTrainedEvent HintTrained { get; } = new HintTrainedEvent();

    void Awake()
    {
        btnBackground.onClick.AddListener(HandleCanceled);
        btnConfirm.onClick.AddListener(HandleConfirmed);
        btnTrain.onClick.AddListener(HandleTrained);
    }

    public bool IsVisible => gameObject.activeSelf;

    public void SetVisible(bool isVisible)
    {
        gameObject.SetActive(isVisible);
    }

    async void Hide()
    {
        SetVisible(false);
        // After the modal is deactivated, all input events are bypassed for one frame, so the tap
        // that closed it does not act on what lies beneath.
        await Singleton<InputManager>.Instance.BypassAllEventForFrames(1);
    }

    void HandleCanceled()
    {
        // A background tap dismisses the modal without raising either event.
        Hide();
    }

    void HandleConfirmed()
    {
        Hide();
        // Hide is async void and not awaited, so subscribers are invoked as soon as the modal has
        // been deactivated, inside the one-frame input bypass.
        HintConfirmed.Invoke();
    }

    void HandleTrained()
    {
        Hide();
        HintTrained.Invoke();
    }
}
