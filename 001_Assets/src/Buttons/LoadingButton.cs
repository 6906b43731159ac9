/*
 * A Button that, when disabled, hides all its child objects and shows loadingIcon instead. Any
 * other state shows the children and hides the icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingButton : Button
{
    [SerializeField]
    private GameObject loadingIcon;

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        base.DoStateTransition(state, instant);

        switch (state)
        {
            case SelectionState.Normal:
            case SelectionState.Highlighted:
            case SelectionState.Pressed:
            case SelectionState.Selected:
                SetLoadingIcon(false);
                break;
            case SelectionState.Disabled:
                SetLoadingIcon(true);
                break;
        }
    }

    private void SetLoadingIcon(bool isShow)
    {
        var gameObjects = transform.gameObject.GetAllChild();
        {
            foreach (var go in gameObjects)
            {
                go.SetActive(!isShow);
            }
        }
        // Set after the loop so the icon ends in the wanted state even if it is among the children
        // the loop toggles.
        loadingIcon.SetActive(isShow);
    }
}
