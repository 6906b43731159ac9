/*
 * Lets a scroll view grow with its text. A ContentSizeFitter set to preferred height is added to
 * txtContent, and the ScrollRect on this object is cached for MoveToTop.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollableText : MonoBehaviour
{    
    public Text txtContent;
    
    private float _initContentHeight;
    private RectTransform _contentRect;
    private Vector2 _contentOrgSize;
    private bool _isInitialized;
    private ContentSizeFitter _fitter;
    private ScrollRect _scrollRect;

    private void Awake()
    {
        Initialize();
    }

    public void Initialize()
    {
        // The flag stops a second fitter from being added when Initialize is called both from
        // other code and from Awake.
        if (_isInitialized)
        {
            return;
        }
        _fitter = txtContent.gameObject.AddComponent<ContentSizeFitter>();
        _fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        _scrollRect = gameObject.GetComponent<ScrollRect>();
        _isInitialized = true;
    }

    public void SetContentText(string text)
    {
        txtContent.text = text;
    }

    public void MoveToTop()
    {
        // Without a ScrollRect on this object, the call does nothing.
        if(_scrollRect != null)
        {
            _scrollRect.MoveToTop();
        }
    }

}
