// Stand-in for UnityEngine.Transform and RectTransform (Unity engine): the hierarchy and plain local/world math
// (positions through the parent chain; RectTransform keeps anchors, pivot, sizeDelta and derives rect/offsets from them).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// World position, rotation and scale are computed on each read by walking the parent chain,
    /// and the world setters convert back into the local fields. A RectTransform derives its local
    /// position from its anchors, pivot and the parent's rect on every read, so resizing the parent
    /// moves it.
    /// </summary>
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPos, localScl = Vector3.one;
        internal Quaternion localRot = Quaternion.identity;

        internal Transform() { }
        internal virtual Vector3 LocalPos { get => localPos; set => localPos = value; }
        internal List<Transform> Siblings => parentT != null ? parentT.children : go.isAsset ? null : Engine.roots;
        internal void CopyLocal(Transform s)
        {
            localRot = s.localRot; localScl = s.localScl;
            if (this is RectTransform r && s is RectTransform o) r.CopyRect(o); else LocalPos = s.LocalPos;
        }
        internal void Attach(Transform p) { Siblings?.Remove(this); parentT = p; Siblings?.Add(this); }

        public Vector3 localPosition { get => LocalPos; set => LocalPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value; }
        public Vector3 localScale { get => localScl; set => localScl = value; }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }
        public Vector3 position
        {
            get => parentT == null ? LocalPos : parentT.TransformPoint(LocalPos);
            set => LocalPos = parentT == null ? value : parentT.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentT == null ? localRot : parentT.rotation * localRot;
            set => localRot = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentT == null ? localScl : Vector3.Scale(parentT.lossyScale, localScl);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        /// <summary>
        /// A plain flag in this stub that no change to the transform ever sets, while Unity sets it
        /// to true whenever position, rotation, scale or parent change.
        /// </summary>
        public bool hasChanged { get; set; }

        public Transform parent { get => parentT; set => SetParent(value); }
        public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => index >= 0 && index < children.Count ? children[index] : throw new UnityException("Transform child out of bounds");
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentT) if (t == p) return true; return false; }
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                t = t.children.Find(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentT) return;
            if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot make a Transform a child of itself or of its own children."); return; }
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            bool was = go.activeInHierarchy;
            var old = parentT;
            if (p == null) go.sceneData = root.go.sceneData;
            Attach(p);
            if (worldPositionStays) { rotation = wr; position = wp; localScl = p == null ? ws : Div(ws, p.lossyScale); }
            if (was != go.activeInHierarchy) Engine.SyncTree(go);
            // Only OnTransformChildrenChanged goes out here. Unity also sends
            // OnTransformParentChanged to the moved transform and its children, and this stub
            // never sends it.
            if (old != null) Engine.SendToAll(old.go, "OnTransformChildrenChanged", null, true);
            if (p != null) Engine.SendToAll(p.go, "OnTransformChildrenChanged", null, true);
        }
        public void DetachChildren() { foreach (var c in children.ToArray()) c.SetParent(null); }
        public int GetSiblingIndex() => Siblings?.IndexOf(this) ?? 0;
        public void SetSiblingIndex(int index)
        {
            var s = Siblings;
            if (s == null) return;
            s.Remove(this);
            s.Insert(Mathf.Clamp(index, 0, s.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { rotation = r; position = p; }

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = LocalPos + localRot * Vector3.Scale(localScl, p);
            return parentT == null ? v : parentT.TransformPoint(v);
        }
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var v = parentT == null ? p : parentT.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(localRot) * (v - LocalPos), localScl);
        }
        public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 TransformVector(Vector3 v) => rotation * Vector3.Scale(lossyScale, v);
        public Vector3 InverseTransformVector(Vector3 v) => Div(Quaternion.Inverse(rotation) * v, lossyScale);
        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

        public void Translate(Vector3 translation, Space relativeTo = Space.Self) => position += relativeTo == Space.World ? translation : TransformDirection(translation);
        public void Translate(float x, float y, float z, Space relativeTo = Space.Self) => Translate(new Vector3(x, y, z), relativeTo);
        public void Translate(Vector3 translation, Transform relativeTo) => position += relativeTo != null ? relativeTo.TransformDirection(translation) : translation;
        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRot = localRot * q; else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) localRot = localRot * Quaternion.AngleAxis(angle, axis); else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) { var d = worldPosition - position; if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp); }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public enum Edge { Left, Right, Top, Bottom }
        float z;
        public Vector2 anchoredPosition { get; set; }
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector3 anchoredPosition3D { get => new Vector3(anchoredPosition.x, anchoredPosition.y, z); set { anchoredPosition = value; z = value.z; } }

        internal void CopyRect(RectTransform o) { anchorMin = o.anchorMin; anchorMax = o.anchorMax; pivot = o.pivot; sizeDelta = o.sizeDelta; anchoredPosition = o.anchoredPosition; z = o.z; }
        Rect ParentRect => parentT is RectTransform p ? p.rect : default;
        Vector2 AnchorRef
        {
            get
            {
                var pr = ParentRect;
                return new Vector2(pr.x + pr.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x), pr.y + pr.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y));
            }
        }
        internal override Vector3 LocalPos
        {
            get { var r = AnchorRef + anchoredPosition; return new Vector3(r.x, r.y, z); }
            set { anchoredPosition = (Vector2)value - AnchorRef; z = value.z; }
        }
        public Rect rect
        {
            get
            {
                var s = sizeDelta + Vector2.Scale(anchorMax - anchorMin, ParentRect.size);
                return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y);
            }
        }
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            var s = sizeDelta;
            s[i] = size - ParentRect.size[i] * (anchorMax[i] - anchorMin[i]);
            sizeDelta = s;
        }
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int i = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            Vector2 amin = anchorMin, amax = anchorMax, sd = sizeDelta, ap = anchoredPosition;
            amin[i] = amax[i] = end ? 1 : 0;
            sd[i] = size;
            ap[i] = end ? -inset - size * (1 - pivot[i]) : inset + size * pivot[i];
            anchorMin = amin; anchorMax = amax; sizeDelta = sd; anchoredPosition = ap;
        }
        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }
        /// <summary>
        /// Empty in this stub. Rect, offsets and local position are derived again on each read, so
        /// no update is ever pending.
        /// </summary>
        public void ForceUpdateRectTransforms() { }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }
}
