/*
 * Makes its object the last sibling whenever it is enabled, so it draws above its siblings.
 */
using UnityEngine;

public class BringToFront : MonoBehaviour
{
    private void OnEnable()
    {
        transform.SetAsLastSibling();
    }
}
