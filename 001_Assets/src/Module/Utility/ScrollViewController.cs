/*
 * Drives a pop-up picker: toggle options under a ToggleGroup that slide up into view with a mask
 * behind them and slide back down on OK or Cancel. Start caches the panel rect and its height as
 * the slide distance, then moves the panel that far below its laid-out position and deactivates
 * it. SetScrollView must run before opening: it creates any missing option copies, labels them
 * from each content's ToString, turns on the first and sizes the group. OK copies the chosen label
 * into choiceText and fires onContentChanged, and both buttons clear that callback.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ScrollViewController : MonoBehaviour
{
    public enum ScrollViewStatus
    {
        Close,
        Open,
        Sliding
    };

    public delegate void OnContentChanged();

    public float slideTime = 0.2f;
    public string choiceText;

    public Button okBtn;
    public Button cancelBtn;

    public ToggleGroup toggleGroup;

    public GameObject mask;

    public GameObject optionObject;

    public OnContentChanged onContentChanged;

    /// <summary>
    /// The default value is Close, which matches the hidden state Start sets up.
    /// </summary>
    private ScrollViewStatus _panelStatus;

    private RectTransform _scrollSelectRect;
    private float _scrollSelectDisplacement;
    private Vector2 _scrollSelectShowPos;
    private Vector2 _scrollSelectHidePos;

    private void Start()
    {
        InitScrollViewSetting();
        InitUiListener();
    }

    public void SetScrollView(System.Collections.Generic.List<System.Object> contents)
    {
        int optionNum = toggleGroup.transform.childCount;
        if (optionNum < contents.Count)
        {
            for (int i = 0; i < contents.Count - optionNum; i++)
            {
                GameObject newOption = Instantiate(optionObject);
                // The suffix reduces to optionNum + i: with 3 existing options and 5 contents, the
                // copies are named with 3 and 4.
                newOption.name = optionObject.name + (contents.Count - (contents.Count - optionNum) + i);
                newOption.SetParent(toggleGroup.gameObject);
            }
        }

        // Options past contents.Count keep their earlier state; closing deactivates all of them,
        // so the next open shows only those set here.
        System.Collections.Generic.List<GameObject> options = toggleGroup.gameObject.GetAllChild();
        for (int i = 0; i < contents.Count; i++)
        {
            // Only the first option starts selected.
            options[i].GetComponent<Toggle>().isOn = i == 0;
            options[i].FindChild("Label").GetComponent<Text>().text = contents[i].ToString();
            options[i].SetActive(true);
        }

        // With 4 options of min height 60 the group becomes 240 high; the width comes from
        // _scrollSelectRect, so Start must already have run.
        float optionHeight = optionObject.GetComponent<LayoutElement>().minHeight;
        toggleGroup.gameObject.GetComponent<RectTransform>().sizeDelta =
            new Vector2(_scrollSelectRect.sizeDelta.x, contents.Count * optionHeight);
    }

    public async void SlideScrollViewPanel(ScrollViewStatus scrollViewStatus)
    {
        // A request for the current state or one made mid-slide is ignored, so quick repeated taps
        // are dropped.
        if (scrollViewStatus == _panelStatus || _panelStatus == ScrollViewStatus.Sliding)
            return;

        _panelStatus = ScrollViewStatus.Sliding;
        bool IsMoveUp = scrollViewStatus == ScrollViewStatus.Open;

        await Singleton<EffectUtil>.Instance.SlideDisplacement(_scrollSelectRect, _scrollSelectDisplacement,
            slideTime, forceSlide: false, moveUp: IsMoveUp);

        _panelStatus = scrollViewStatus;
        // Visibility and the mask follow the final state and are set only after the tween ends.
        gameObject.SetActive(_panelStatus == ScrollViewStatus.Open);
        mask.SetActive(_panelStatus == ScrollViewStatus.Open);

        if (_panelStatus == ScrollViewStatus.Close)
            DisableAllOption();
    }

    private void InitScrollViewSetting()
    {
        _scrollSelectRect = GetComponent<RectTransform>();
        _scrollSelectDisplacement = _scrollSelectRect.rect.height;
        _scrollSelectShowPos = _scrollSelectRect.anchoredPosition;
        _scrollSelectHidePos = _scrollSelectShowPos - new Vector2(0, _scrollSelectDisplacement);

        _scrollSelectRect.anchoredPosition = _scrollSelectHidePos;

        mask.SetActive(false);
        gameObject.SetActive(false);
    }

    private void InitUiListener()
    {
        okBtn.onClick.AddListener(OnOkBtnClick);
        cancelBtn.onClick.AddListener(OnCancelBtnClick);
    }

    private void OnOkBtnClick()
    {
        // The close slide is not awaited, so the selection is read at once while the panel still
        // moves.
        SlideScrollViewPanel(ScrollViewStatus.Close);

        Toggle activeToggle = toggleGroup.ActiveToggles().FirstOrDefault();
        if (activeToggle == null)
        {
            return;
        }
        
        choiceText = activeToggle.gameObject.FindChild("Label").GetComponent<Text>().text;
        
        if(onContentChanged == null)
        {
            return;
        }
        
        onContentChanged();
        // Clearing it after the call makes each registered callback fire for a single
        // confirmation.
        onContentChanged = null;
    }

    private void OnCancelBtnClick()
    {
        SlideScrollViewPanel(ScrollViewStatus.Close);

        onContentChanged = null;
    }

    private void DisableAllOption()
    {
        System.Collections.Generic.List<GameObject> optionObj = toggleGroup.gameObject.GetAllChild();
        foreach (GameObject obj in optionObj)
        {
            obj.SetActive(false);
        }
    }
}
