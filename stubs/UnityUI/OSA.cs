// Stand-in for Optimized ScrollView Adapter (Com.TheFallenGames.OSA) and its frame8 extension: a list that really makes
// views holders (instances of the item prefab, under the content) for the items in view, recycles them as the view
// moves, and scrolls smoothly over frames. With no layout, the view is the item at the scroll position and its two
// neighbours; one item is one step of the position, and a drag of one item prefab's width moves it by one.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Com.TheFallenGames.OSA.Core;

namespace Com.TheFallenGames.OSA.Core
{
    public abstract class AbstractViewsHolder
    {
        public RectTransform root;
        public int ItemIndex { get; set; }

        public virtual void Init(RectTransform rootPrefab, int itemIndex, bool activateRootGameObject = true, bool callCollectViews = true)
        {
            root = UnityEngine.Object.Instantiate(rootPrefab);
            if (activateRootGameObject) root.gameObject.SetActive(true);
            ItemIndex = itemIndex;
            if (callCollectViews) CollectViews();
        }

        public virtual void CollectViews() { }
    }

    public abstract class BaseItemViewsHolder : AbstractViewsHolder { }

    [Serializable]
    public class BaseParams
    {
        public RectTransform content;
    }

    public abstract class OSA<TParams, TItemViewsHolder> : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
        where TParams : BaseParams
        where TItemViewsHolder : BaseItemViewsHolder
    {
        [SerializeField] protected TParams _Params = Activator.CreateInstance<TParams>();
        protected readonly List<TItemViewsHolder> _VisibleItems = new List<TItemViewsHolder>();
        int _ItemsCount;
        float _Position;
        Coroutine _Scrolling;
        Action _OnDragEnd, _OnDragBegin;

        public TParams Parameters => _Params;
        public bool IsInitialized { get; private set; }
        protected int _VisibleItemsCount => _VisibleItems.Count;
        public virtual int GetItemsCount() => _ItemsCount;

        protected virtual void Start() => Init();
        protected virtual void Update() { }

        public void Init()
        {
            if (IsInitialized) return;
            CustomParams.ParamsFiller.Fill(_Params, this);
            IsInitialized = true;
        }

        protected abstract TItemViewsHolder CreateViewsHolder(int itemIndex);
        protected abstract void UpdateViewsHolder(TItemViewsHolder newOrRecycled);

        // Callbacks for the end and the start of a user drag.
        protected void BindEventCallback(Action onDragEnd, Action onDragBegin) { _OnDragEnd = onDragEnd; _OnDragBegin = onDragBegin; }

        /// <summary>
        /// contentPanEndEdgeStationary and keepVelocity are ignored here, while OSA uses them to
        /// choose which content edge holds still and whether scrolling momentum survives the reset.
        /// </summary>
        public virtual void ResetItems(int itemsCount, bool contentPanEndEdgeStationary = false, bool keepVelocity = false)
        {
            Init();
            foreach (var vh in _VisibleItems) if (vh.root != null) Destroy(vh.root.gameObject);
            _VisibleItems.Clear();
            _ItemsCount = itemsCount;
            _Position = Mathf.Clamp(_Position, 0, Math.Max(0, itemsCount - 1));
            Refresh();
        }

        // Shows the items around the scroll position: keeps those still in view, recycles the others for the new ones.
        void Refresh()
        {
            int center = Mathf.RoundToInt(_Position), first = Math.Max(0, center - 1), last = Math.Min(_ItemsCount - 1, center + 1);
            var free = _VisibleItems.FindAll(vh => vh.ItemIndex < first || vh.ItemIndex > last);
            _VisibleItems.RemoveAll(free.Contains);
            for (int i = first; i <= last; i++)
            {
                if (_VisibleItems.Exists(vh => vh.ItemIndex == i)) continue;
                TItemViewsHolder vh;
                if (free.Count > 0) { vh = free[0]; free.RemoveAt(0); vh.ItemIndex = i; }
                else { vh = CreateViewsHolder(i); vh.root.SetParent(_Params.content != null ? _Params.content : transform, false); }
                UpdateViewsHolder(vh);
                _VisibleItems.Add(vh);
            }
            foreach (var vh in free) if (vh.root != null) Destroy(vh.root.gameObject);
            _VisibleItems.Sort((a, b) => a.ItemIndex.CompareTo(b.ItemIndex));
            foreach (var vh in _VisibleItems) vh.root.SetSiblingIndex(vh.ItemIndex - first);
        }

        void MoveTo(float position)
        {
            _Position = Mathf.Clamp(position, 0, Math.Max(0, _ItemsCount - 1));
            Refresh();
        }

        /// <summary>
        /// normalizedOffsetFromViewportStart and normalizedPositionOfItemPivotToUse are ignored, so
        /// the scroll ends with the item index itself as the position; OSA uses them to place the
        /// item's pivot at an offset inside the viewport.
        /// </summary>
        public virtual bool SmoothScrollTo(int itemIndex, float duration, float normalizedOffsetFromViewportStart = 0f, float normalizedPositionOfItemPivotToUse = 0f, Func<float, bool> onProgress = null, bool overrideCurrentScrollingAnimation = false)
        {
            if (_Scrolling != null)
            {
                if (!overrideCurrentScrollingAnimation) return false;
                StopCoroutine(_Scrolling);
            }
            _Scrolling = StartCoroutine(Scroll(itemIndex, duration, onProgress));
            return true;
        }

        IEnumerator Scroll(int itemIndex, float duration, Func<float, bool> onProgress)
        {
            float from = _Position, t = 0;
            while (true)
            {
                t = duration > 0 ? Math.Min(1, t + Time.deltaTime / duration) : 1;
                MoveTo(Mathf.Lerp(from, itemIndex, Mathf.SmoothStep(0, 1, t)));
                if ((onProgress != null && !onProgress(t)) || t >= 1) break;
                yield return null;
            }
            _Scrolling = null;
        }

        float ItemWidth => _Params is CustomParams.BaseParamsWithPrefab p && p.itemPrefab != null && p.itemPrefab.rect.width > 0 ? p.itemPrefab.rect.width : 1;

        public virtual void OnBeginDrag(PointerEventData eventData) => _OnDragBegin?.Invoke();
        public virtual void OnDrag(PointerEventData eventData) => MoveTo(_Position - eventData.delta.x / ItemWidth);
        public virtual void OnEndDrag(PointerEventData eventData)
        {
            SmoothScrollTo(Mathf.RoundToInt(_Position), 0.2f, 0, 0, null, true);
            _OnDragEnd?.Invoke();
        }
    }
}

namespace Com.TheFallenGames.OSA.CustomParams
{
    [Serializable]
    public class BaseParamsWithPrefab : BaseParams
    {
        public RectTransform itemPrefab;
    }

    [Serializable]
    public class BaseParamsWithPrefabAndData<TData> : BaseParamsWithPrefab
    {
        public List<TData> Data { get; set; } = new List<TData>();
    }

    // The params' object fields as the scene data would hold them: blank placeholders (a hidden item prefab) under "Params".
    static class ParamsFiller
    {
        public static void Fill(object parameters, Component owner)
        {
            Transform holder = null;
            foreach (var f in parameters.GetType().GetFields())
            {
                if (f.GetValue(parameters) is UnityEngine.Object o && o != null) continue;
                if (!typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType != typeof(GameObject) || f.FieldType.IsAbstract) continue;
                if (holder == null) { holder = new GameObject("Params").transform; holder.SetParent(owner.transform, false); }
                var go = new GameObject(f.Name, typeof(RectTransform));
                go.transform.SetParent(holder, false);
                if (f.Name == "itemPrefab") go.SetActive(false);
                var c = f.FieldType == typeof(GameObject) ? null : go.GetComponent(f.FieldType) ?? go.AddComponent(f.FieldType);
                if (c is MonoBehaviour) Placeholders.Fill(c);
                f.SetValue(parameters, c == null ? go : (object)c);
            }
        }
    }
}

namespace Com.TheFallenGames.OSA.DataHelpers
{
    // The data helpers of OSA are not used by the game; the namespace is imported.
    public static class DataHelpersInfo { }
}

namespace frame8.Logic.Misc.Other.Extensions
{
    public static class UnityExtensions
    {
        public static T GetComponentAtPath<T>(this Transform tr, string path, out T foundComponent) where T : Component
        {
            var child = path == null ? tr : tr.Find(path);
            foundComponent = child == null ? null : child.GetComponent<T>();
            return foundComponent;
        }
    }
}
