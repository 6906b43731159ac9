/*
 * Abstract base that holds shared list geometry fields, an item counter and one item-added
 * callback. Subclasses create items in AddToList, update _currentItemCount and call EmitOnAdded
 * with the item's order.
 */
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.Serialization;

public abstract class ListView : MonoBehaviour
{
    public delegate void OnItemAdded(GameObject gameObject, object data, int order);

    [FormerlySerializedAs("_listview")]
    public Transform listview;

    protected RectTransform _listviewRect;

    protected float _listviewX;
    protected float _listviewY;
    protected float _listviewW;
    protected float _listviewH;
    protected float _listviewInitBottom;
    protected float _listviewInitTop;
    protected float _listviewInitLeft;
    protected float _listviewInitRight;

    /// <summary>
    /// A value of -1 marks a size not yet computed; ClearList resets the calculated sizes to it.
    /// </summary>
    protected int _itemCountPerPage = -1;

    protected float _calculatedHeight = -1;
    protected float _calculatedWidth = -1;

    protected int _currentItemCount = 0;

    protected event OnItemAdded OnItemAddedCallback;

    public void EmitOnAdded(GameObject go, object data, int order)
    {
        if (OnItemAddedCallback != null)
        {
            OnItemAddedCallback.Invoke(go, data, order);
        }
    }

    public OnItemAdded GetOnItemAddedCallback()
    {
        return OnItemAddedCallback;
    }

    /// <summary>
    /// Replaces any existing subscribers, so only the handler passed here stays registered.
    /// </summary>
    public void SetOnAddedEvent(OnItemAdded onAddedEvent)
    {
        OnItemAddedCallback = null;
        OnItemAddedCallback += onAddedEvent;
    }

    public virtual void ClearList()
    {
        _calculatedHeight = -1;
        _calculatedWidth = -1;
    }

    public virtual void AddToList(string resourcePath, object data) { }

    protected bool IsListEmpty()
    {
        return _currentItemCount == 0;
    }

    protected Vector2 GetCanvasScale()
    {
        return UIUtil.GetCanvasScale();
    }
}
