/*
 * Scales its own object through a quick overshoot when shown and down to closedScale when hidden,
 * with AnimationUtil passing each step's scale to ScaleUpdate. Hide waits for the closing
 * animation before invoking the closed callback. InitBouncePanel starts the same animation without
 * waiting and invokes the callback at once. Closing leaves the object active at closedScale rather
 * than deactivating it.
 */
#region

using System;
using Commons;
using UniRx.Async;
using UnityEngine;

#endregion

public class ModalBounce : MonoBehaviour
{
    public delegate void OnModalClosed();

    public Vector3 openedScale = Vector3.one;
    public Vector3 expandScale = new Vector3(1.1f, 1.1f, 1.1f);
    public Vector3 closedScale = new Vector3(0.8f, 0f, 0f);

    protected Transform modalTransform;

    protected OnModalClosed onModalClosed;

    protected void SetModalTransform(Transform t)
    {
        modalTransform = t;
    }

    public void Show()
    {
        gameObject.SetActive(true);
        AnimationShowing();
    }

    public void InitBouncePanel()
    {
        AnimationClosing().Forget();
        TriggerOnModalClosed();
    }

    public async void Hide()
    {
        await AnimationClosing();
        TriggerOnModalClosed();
    }

    public void SetOnModalClosed(OnModalClosed onModalClosedCallback)
    {
        onModalClosed = onModalClosedCallback;
    }

    private void ScaleUpdate(Vector3 scale)
    {
        gameObject.transform.localScale = scale;
    }

    private async void AnimationShowing()
    {
        await Singleton<AnimationUtil>.Instance.AnimateMove(closedScale, expandScale, 0.1f, ScaleUpdate);
        await Singleton<AnimationUtil>.Instance.AnimateMove(expandScale, openedScale, 0.1f, ScaleUpdate);
    }

    private async UniTask AnimationClosing()
    {
        await Singleton<AnimationUtil>.Instance.AnimateMove(openedScale, closedScale, 0.1f, ScaleUpdate);

        // Sets the final scale explicitly so the panel ends exactly at closedScale.
        transform.localScale = closedScale;
    }

    private void TriggerOnModalClosed()
    {
        onModalClosed?.Invoke();
    }
}
