/*
 * Makes a draggable floating button that sits on the left or right screen edge and stores its spot
 * in PlayerPrefs as proportions of screen width and height. Pointer events track how long the
 * button is held: a release before interval fires onClick, while holding fires onPress every
 * interval seconds. Dragging moves the button with a short tween. Ending a drag snaps it to the
 * nearer side edge and clamps y between padded limits. The onClick listener logs analytics,
 * invokes the attached Button and focuses the player's territory.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;

public class FloatingButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Also serves as the cutoff between a click and a hold.
    /// </summary>
    [SerializeField] float interval;    //（單位：秒）
    /// <summary>
    /// Fraction of the screen height kept clear at the top and at the bottom.
    /// </summary>
    const float PaddingYPortion = 0.15f;

    bool _invokeOnce = false;   //只呼叫一次（如果設為X，則會每隔X秒呼叫一次，直到呼叫按鈕被釋放）
    bool _isPointerDown = false;

    float _recordTime;
    bool _hadInvoke = false;

    RectTransform _rectTransform;   //要被拖曳之物件的 RectTransform
    Image _floatingImg;

    public Sprite onClickImg;
    public Sprite unClickImg;

    float _scale;
    float _minX;
    float _minY;
    float _maxX;
    float _maxY;
    float _midX;
    void Start()
    {
        _rectTransform = gameObject.GetComponent<RectTransform>();
        _floatingImg = gameObject.GetComponent<Image>();
        // Example: a screen 1920 pixels high gives 288 pixels of vertical padding.
        float relativePaddingY = Screen.height * PaddingYPortion;
        // The scale follows the axis the CanvasScaler matches: height when matchWidthOrHeight is
        // 1, width otherwise.
        _scale = UIUtil.GUICanvasObj.GetComponent<CanvasScaler>().matchWidthOrHeight == 1 ? UIUtil.GetCanvasScale().y : UIUtil.GetCanvasScale().x;
        // The limits are the button's half-size in screen pixels. A width of 100 at scale 0.5
        // gives a _minX of 25 and, on a screen 1080 wide, a _maxX of 1055.
        _minX = _rectTransform.sizeDelta.x / 2 * _scale;
        _minY = _rectTransform.sizeDelta.y / 2 * _scale + relativePaddingY;
        _maxX = Screen.width - _minX;
        _maxY = Screen.height - _minY;
        _midX = Screen.width / 2;
        float yPos = (_minY + _maxY) / 2;
        Vector2 targetPos = GetBtnPositionProportion();
        // A missing saved position reads as (0,0), which places the button at the right edge,
        // vertically centered.
        _rectTransform.position = targetPos == Vector2.zero ? new Vector3(_maxX, yPos, 0) : new Vector3(Screen.width * targetPos.x, Screen.height * targetPos.y, 0);
        onClick.AddListener(() =>
        {
            // Without map settings the click does nothing.
            if (MapUtils.MapSetting == null) return;
            Singleton<AnalyticsManager>.Instance.Log(Valderix.AnalyticsEvents.HexagonMapEvents.ClickCompass());
            gameObject.GetComponent<Button>().onClick.Invoke();
            Singleton<HexagonSelectManager>.Instance.FocusSelfTerritory(true, false, true);
        });

    }

    void Update()
    {
        // 按鈕只呼叫一次
        if (_invokeOnce && _hadInvoke)
        {
            return;
        }

        // 每隔指定秒數呼叫一次
        if (_isPointerDown && Time.time - _recordTime > interval)
        {
            // While the button is held, each elapsed interval fires onPress and restarts the
            // timer.
            _hadInvoke = true;
            _recordTime = Time.time;
            onPress.Invoke();
        }
    }

    #region "IEventSystemHandler interface implementation -----------------------------"
    public UnityEvent onClick = new UnityEvent();
    public UnityEvent onPress = new UnityEvent();

    /// <summary>按鈕被壓下</summary>
    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        _isPointerDown = true;
        _recordTime = Time.time;

        // 按鈕變其他圖
        _floatingImg.sprite = onClickImg;
    }

    /// <summary>按鈕被釋放</summary>
    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        _isPointerDown = false;
        // Counts as a click only if no repeat fired during this press and the press ended within
        // interval.
        if (!_hadInvoke && Time.time - _recordTime < interval)
        {
            onClick.Invoke();
        }
        _hadInvoke = false;

        // 按鈕變回原圖
        _floatingImg.sprite = unClickImg;
    }

    /// <summary>滑鼠離開物件的範圍</summary>
    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        // Leaving the button cancels the hold so no further repeats fire.
        _isPointerDown = false;
        _hadInvoke = false;
    }

    /// <summary>
    /// 由滑鼠的 (X, Y) 位置轉換成 RectTransform 的空間座標，然後設定 RectTransform 的移動 tween
    /// </summary>
    /// <param name="position">螢幕座標</param>
    void SetRectTransformPos(Vector2 position, Camera camera)
    {
        Vector3 globalMousePos;
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(_rectTransform, position, camera, out globalMousePos))
        {
            _rectTransform.transform.DOMove(globalMousePos, 0.1f);
        }
        // Stored as fractions of the screen size so the spot survives resolution changes; for
        // example, x 540 on a screen 1080 wide saves 0.5.
        SetBtnPositionProportion(new Vector2(globalMousePos.x / Screen.width, globalMousePos.y / Screen.height));
    }

    void SetBtnPositionProportion(Vector2 globalMousePos)
    {
        PlayerPrefs.SetFloat("BtnBackLandPositionProportionX", globalMousePos.x);
        PlayerPrefs.SetFloat("BtnBackLandPositionProportionY", globalMousePos.y);
    }

    Vector2 GetBtnPositionProportion()
    {
        Vector2 targetPos = Vector2.zero;
        targetPos.x = PlayerPrefs.GetFloat("BtnBackLandPositionProportionX");
        targetPos.y = PlayerPrefs.GetFloat("BtnBackLandPositionProportionY");
        return targetPos;
    }

    // IBeginDragHandler / IDragHandler / IEndDragHandler 這三個就是在做拖曳物件時的行為
    void IBeginDragHandler.OnBeginDrag(PointerEventData eventData) { }
    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        SetRectTransformPos(eventData.position, eventData.pressEventCamera);
    }

    void IEndDragHandler.OnEndDrag(PointerEventData eventData)
    {
        float xPos = _rectTransform.position.x;
        float yPos = _rectTransform.position.y;
        // Example: on a screen 1080 wide _midX is 540, so a drop at x 400 snaps to _minX and a
        // drop at x 700 snaps to _maxX.
        xPos = xPos < _midX ? _minX : _maxX;
        if (yPos < _minY)
        {
            yPos = _minY;
        }
        else if (yPos > _maxY)
        {
            yPos = _maxY;
        }
        Vector2 newPostion = new Vector2(xPos, yPos);
        SetRectTransformPos(newPostion, eventData.pressEventCamera);
    }
    #endregion
}
