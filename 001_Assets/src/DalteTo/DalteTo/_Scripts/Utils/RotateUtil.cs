/*
 * Rotates this UI element every frame by x, y and z degrees in local space, so its speed follows
 * the frame rate.
 */
using UnityEngine;

public class RotateUtil : MonoBehaviour
{
    public float x;
    public float y;
    public float z;

    private RectTransform _rectTransform;

    private void Awake()
    {
        _rectTransform = gameObject.GetComponent<RectTransform>();
    }

    private void Update()
    {
        if (_rectTransform == null)
        {
            return;
        }
        _rectTransform.Rotate(x, y, z);
    }
}
