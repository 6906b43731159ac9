/*
 * Drives a slide-in drop-down of toggle options with confirm and cancel buttons, and reports the
 * confirmed option's label text through OnChangeSelectedTextCallback. _currentSelectIndex holds
 * the committed choice: opening re-checks that toggle, confirming reads the toggles back into it,
 * and cancelling just closes and leaves it unchanged. _isSliding and _isPanelSlidedIn keep opening
 * and closing from overlapping or repeating.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

public class DropDownMenuManager : MonoBehaviour
{
    public Button btnConfirm;
    public Button btnCancel;

    private List<GameObject> _menuItemList = new List<GameObject>();

    [SerializeField]
    private GameObject toggleGroup;

    private bool _isPanelSlidedIn;
    private bool _isSliding;
    private Hashtable _moveParams;
    private int _currentSelectIndex;

    private string _currentSelectedString = "";
    private RectTransform _rectTransform;

    public delegate void OnValueChanged(string selectedAnswer);

    public event OnValueChanged OnChangeSelectedTextCallback;
    
    void Awake()
    {
        // Requires toggleGroup to have at least one child. The first option starts selected and
        // its label is cached.
        _menuItemList = toggleGroup.GetAllChild();
        _currentSelectIndex = 0;
        _menuItemList[0].GetComponent<ToggleButton>().isOn = true;
        _currentSelectedString = _menuItemList[0].GetComponentInChildren<Text>().text;
        _rectTransform = gameObject.GetComponent<RectTransform>();
        InitializeListener();
    }

    private void InitializeListener()
    {
        btnConfirm.onClick.AddListener(GetChoiceAndSetOption);
        btnCancel.onClick.AddListener(CloseMenuPanel);
    }

    public void InitializeSelectedIndex(string initChooseText)
    {
        for (int i = 0; i < _menuItemList.Count; i++)
        {
            // Matches on label text. With duplicate labels the last match becomes the index. With
            // no match, every toggle turns off and the index keeps its old value.
            var isInitOption = _menuItemList[i].GetComponentInChildren<Text>().text == initChooseText;
            _menuItemList[i].GetComponent<ToggleButton>().isOn = isInitOption;
            if (isInitOption)
            {
                _currentSelectIndex = i;
            }
        }
    }

    public void ToggleMenuPanel()
    {
        if (_isPanelSlidedIn)
        {
            CloseMenuPanel();
        }
        else
        {
            OpenMenuPanel();
        }
    }

    public async void OpenMenuPanel()
    {
        if (_isSliding || _isPanelSlidedIn)
        {
            return;
        }

        _isSliding = true;
        for (int i = 0; i < _menuItemList.Count; i++)
        {
            if (_currentSelectIndex == i)
            {
                _menuItemList[i].GetComponent<ToggleButton>().isOn = true;
            }
        }
        
        await ShowHidePanel(true);

        _isPanelSlidedIn = true;
        _isSliding = false;
    }

    public async void CloseMenuPanel()
    {
        if (_isSliding || !_isPanelSlidedIn)
        {
            return;
        }

        _isSliding = true;

        await ShowHidePanel(false);

        _isPanelSlidedIn = false;
        _isSliding = false;
    }

    private async UniTask ShowHidePanel(bool isShow)
    {
        var img = GetComponent<Image>();
        if (img != null)
        {
            img.enabled = false;
            img.enabled = true;
        }

        // Shown means pivot Y 0 and hidden means pivot Y 1, with anchored Y driven to 0 both ways,
        // so the panel moves by changing its pivot over 0.5 s.
        var toScale = isShow ? 0f : 1f;
        await DOTween.Sequence()
            .Join(_rectTransform.DOPivotY(toScale, 0.5f).SetEase(Ease.OutExpo))
            .Join(_rectTransform.DOAnchorPosY(0f, 0.5f).SetEase(Ease.OutExpo));

        if (img != null)
        {
            img.enabled = false;
            img.enabled = true;
        }
    }

    private void GetChoiceAndSetOption()
    {
        // Closing is started but not awaited, so the selection below is read while the panel is
        // still sliding.
        CloseMenuPanel();

        for (int i = 0; i < _menuItemList.Count; i++)
        {
            // If several toggles are on, the last one wins.
            if (_menuItemList[i].GetComponent<ToggleButton>().isOn)
            {
                _currentSelectIndex = i;
            }
        }
        
        // With no subscriber, the index still changes but the cached label does not.
        if (OnChangeSelectedTextCallback != null)
        {
            _currentSelectedString = _menuItemList[_currentSelectIndex].GetComponentInChildren<Text>().text;
            OnChangeSelectedTextCallback(_currentSelectedString);
        }
    }
}
