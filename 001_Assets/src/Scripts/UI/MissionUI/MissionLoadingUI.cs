/*
 * Shows a loading object whose text cycles through one, two and three dots, then empty, each
 * second. ShowLoading and HideLoading start and stop that coroutine.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class MissionLoadingUI : MonoBehaviour
{
    [SerializeField]
    private GameObject _missionLoading;
    
    [SerializeField]
    private Text _missionLoadingPointText;
    
    private Coroutine _pointAnim;

    readonly WaitForSeconds _waitForSeconds = new WaitForSeconds(1f);
    readonly StringBuilder _stringBuilder = new StringBuilder();

    private void Awake()
    {
        // Replaces the serialized reference with the object FindChild returns for
        // "MissionLoading", then takes the Text from its "TextPoint" object.
        _missionLoading = _missionLoading.gameObject.FindChild("MissionLoading");
        _missionLoadingPointText = _missionLoading.FindChild("TextPoint").GetComponent<Text>();
    }

    public void ShowLoading()
    {
        _missionLoading.SetActive(true);
        
        // The null check keeps repeated ShowLoading calls from starting a second coroutine.
        if (_pointAnim == null)
        {
            _pointAnim = StartCoroutine(AnimatePoint());    
        }
    }

    public void HideLoading()
    {
        _missionLoading.SetActive(false);

        if (_pointAnim != null)
        {
            StopCoroutine(_pointAnim);
            // The builder is not cleared, so the next ShowLoading resumes from the last dot count.
            _pointAnim = null;
        }
    }

    private IEnumerator AnimatePoint()
    {
        while (true)
        {
            yield return _waitForSeconds;
            // From empty, the dots grow one per second up to three; on the fourth second they are
            // cleared, a four-second cycle.
            if (_stringBuilder.Length < 3)
            {
                _stringBuilder.Append(".");
            }
            else
            {
                _stringBuilder.Clear();        
            }
            
            _missionLoadingPointText.text = _stringBuilder.ToString();
        }
    }
}
