/*
 * Shows the text from CommonUtil.GetVersion in textVersion when the object starts.
 */
using UnityEngine;
using UnityEngine.UI;

public class VersionText : MonoBehaviour
{
    public Text textVersion;

    private void Start()
    {
        textVersion.text = CommonUtil.GetVersion();
    }
}
