/*
 * Abstract base for a panel that slides down from above the canvas into view and back up again
 * with DOTween. IsPanelHidden and IsSliding hold its state: TogglePanel, Show and Hide choose a
 * direction from them, and requests made mid-slide are dropped or retried. Subclasses call init to
 * park the panel off-screen and wire the back button, and can override the hooks that run before
 * and after each slide. Map panels push and pop a UI stack on the scene manager and turn the map
 * renderer off while any of them is open.
 */
using System;
using UniRx.Async;
using DG.Tweening;
using DG.Tweening.CustomPlugins.Async;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

public abstract class SlideDownPanel : MonoBehaviour
{
    public GameObject slideDownPanel;
    public Button btnBack;
    public float slideDuration = 0.3f;

    /// <summary>
    /// Both flags change only once a tween has completed, so IsPanelHidden keeps its old value
    /// while the panel slides.
    /// </summary>
    protected bool IsPanelHidden = true;
    protected bool IsSliding;

    private void Awake()
    {
        AwakeSetting();
    }

    public virtual void TogglePanel()
    {
        if (IsSliding)
            return;

        if (IsPanelHidden)
        {
            PanelSlideIn();
        }
        else
        {
            PanelSlideOut();
        }
    }

    /// <summary>
    /// this method make sure panel will always slide in
    /// </summary>
    public async void Show()
    {
        const float showDelay = 0.2f;
        
        //wait for other panel finish their hide job
        await UniTask.Delay(TimeSpan.FromSeconds(showDelay));
        
        // While sliding out, IsPanelHidden is still false, so the retry branch waits another delay
        // until the slide ends; a visible, idle panel is left alone.
        if (IsPanelHidden)
            PanelSlideIn();
        else if (IsSliding)
            Show();
    }

    /// <summary>
    /// this method make sure panel will always slide out
    /// </summary>
    public async void Hide()
    {
        const float hideDelay = 0.2f;
        
        //wait for other panel finish their show job
        await UniTask.Delay(TimeSpan.FromSeconds(hideDelay));
        
        // While sliding in, IsPanelHidden is still true, so the retry branch waits until the panel
        // is shown before it can slide out.
        if (IsPanelHidden)
        {
            if (IsSliding)
                Hide();
        }
        else 
            PanelSlideOut();
    }

    protected virtual void AwakeSetting()
    {
    }

    /// <summary>
    /// Each call adds another TogglePanel listener to the back button.
    /// </summary>
    protected virtual void init()
    {
        InitPanelPosition();

        if (btnBack != null)
        {
            btnBack.onClick.AddListener(TogglePanel);
        }
    }

    public void OnMapBackReceiver()
    {
        Singleton<MapMenu>.Instance.OnBackReceiver(TogglePanel);
    }

    protected virtual void InitPanelPosition()
    {
        // A local Y equal to the scaled canvas height puts the panel one full screen above its
        // shown position at 0, and a duration of 0 makes the move immediate.
        float panelOffsetY = UIUtil.GetScaledCanvasSize().y;
        DG.Tweening.ShortcutExtensions.DOLocalMoveY(slideDownPanel.GetComponent<RectTransform>(),
            panelOffsetY, 0);
    }

    protected virtual async void PanelSlideIn()
    {
        // The back command stays locked for the whole slide-in and unlocks only after
        // OnPanelSlidedIn has run.
        if (Singleton<MapMenu>.Instance != null)
            Singleton<MapMenu>.Instance.backCommandInvoke.AnimLock();

        IsSliding = true;
        // The subclass hook is awaited, so the tween starts only after its preparation finishes.
        await BeforePanelSlidedIn();

        await slideDownPanel.GetComponent<RectTransform>().DOLocalMoveY(0, slideDuration)
            .SetEase(Ease.OutBounce);

        IsSliding = false;
        IsPanelHidden = false;

        OnPanelSlidedIn();

        if (Singleton<MapMenu>.Instance != null)
            Singleton<MapMenu>.Instance.backCommandInvoke.AnimUnLock();
    }

    protected virtual async void PanelSlideOut()
    {
        IsSliding = true;
        // Unlike the slide-in hook, this one is synchronous and runs before the tween starts.
        BeforePanelSlidedOut();

        var panelRectTrans = slideDownPanel.GetComponent<RectTransform>();
        var panelOffsetY = UIUtil.GetScaledCanvasSize().y;
        await panelRectTrans.DOLocalMoveY(panelOffsetY, slideDuration).SetEase(Ease.OutExpo);

        IsSliding = false;
        IsPanelHidden = true;

        OnPanelSlidedOut();

        Singleton<MapMenu>.Instance.ShowBtnBack();
    }

    protected virtual async UniTask BeforePanelSlidedIn()
    {
    }

    protected virtual bool IsMapPanel()
    {
        return false;
    }

    protected virtual void OnPanelSlidedIn()
    {
        if (!IsMapPanel())
            return;

        Singleton<MapSceneManager>.Instance.AddUiStack();
        Singleton<MapSceneManager>.Instance.SwitchMapRenderer(false);
    }

    /// <summary>
    /// The map renderer comes back only when no other map panel remains: with two open, the stack
    /// drops from 2 to 1 and the map stays hidden.
    /// </summary>
    protected virtual void BeforePanelSlidedOut()
    {
        if (!IsMapPanel())
            return;

        Singleton<MapSceneManager>.Instance.RemoveUiStack();

        if (Singleton<MapSceneManager>.Instance.IsUiStackEmpty())
            Singleton<MapSceneManager>.Instance.SwitchMapRenderer(true);
    }

    protected virtual void OnPanelSlidedOut()
    {
    }
}
