/*
 * Shows one indicator object at a world position, either until Hide is called or, through Flash,
 * for half a second before switching it off; Hide also returns it to its parent's origin.
 */
using System;
using UniRx.Async;
using UnityEngine;

/// <summary>
/// This class indicates click partner action.
/// </summary>
public class PartnerClickIndicator : MonoBehaviour
{
    [SerializeField] private GameObject indicatorObject;

    public void Indicate(Vector3 position)
    {
        indicatorObject.SetActive(true);
        indicatorObject.transform.position = position;
    }

    /// <summary>
    /// The call returns at once, and the object is switched off when the delay ends, even if
    /// Indicate ran again in the meantime.
    /// </summary>
    public async void Flash(Vector3 position)
    {
        indicatorObject.SetActive(true);
        indicatorObject.transform.position = position;

        await UniTask.Delay(TimeSpan.FromSeconds(0.5));
        indicatorObject.SetActive(false);
    }

    public void Hide()
    {
        indicatorObject.transform.localPosition = Vector3.zero;
        indicatorObject.SetActive(false);
    }
}
