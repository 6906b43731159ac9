/*
 * Shrinks target to pressedScale while the pointer is down on this object, and scales it back to
 * its Start scale when the pointer is released or leaves. Each tween starts from the current
 * scale, so a tween cut short continues smoothly.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ClickArea : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    public GameObject target;
    public Vector3 pressedScale = new Vector3(0.9f, 0.9f, 0.9f);
    public float changeScaleDuration = 0.1f;
    
    public Vector3 origScale;

    private void Start()
    {
        if (target != null)
        {
            // When a target is set, this overwrites any origScale set in the inspector.
            origScale = target.transform.localScale;
        }
    }

    public void OnPointerDown(PointerEventData data)
    {
        Singleton<EffectUtil>.Instance.ChangeScale(target, target.transform.localScale, pressedScale, changeScaleDuration);
    }

    public void OnPointerUp(PointerEventData data)
    {
        Singleton<EffectUtil>.Instance.ChangeScale(target, target.transform.localScale, origScale, changeScaleDuration);
    }

    public void OnPointerExit(PointerEventData data)
    {
        Singleton<EffectUtil>.Instance.ChangeScale(target, target.transform.localScale, origScale, changeScaleDuration);
    }
}
