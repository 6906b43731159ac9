/*
 * A CheckButton that shows checkedImage while checked and hides it otherwise. With no image
 * assigned, the state changes without any visual. Its click animation is a short bounce.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;

public class CheckIconButton : CheckButton
{
    private const float ClickAnimDuration = 0.05f;
    
    public GameObject checkedImage;

    protected override void OnInitialize()
    {
        SetCheckImage(IsChecked);
    }

    protected override void OnCheck()
    {
        SetCheckImage(Checked);
    }

    protected override void OnUncheck()
    {
        SetCheckImage(Unchecked);
    }

    protected override async UniTask OnClickAnimation()
    {
        // The bounce is started but not awaited, so the returned task completes at once.
        Singleton<EffectUtil>.Instance.Bounce(this.gameObject, ClickAnimDuration);
    }

    private void SetCheckImage(bool isChecked)
    {
        if (checkedImage == null)
        {
            return;
        }

        checkedImage.SetActive(isChecked);
    }
}
