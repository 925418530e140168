// Stand-in for UnityEngine's Transform and RectTransform: the parent/child tree with local and
// world position, rotation and scale computed for real, and a RectTransform's anchors, pivot,
// size and rect within its parent's rect.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform m_Parent;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 m_LocalPosition = Vector3.zero;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;

        protected internal Transform() { }

        // Moves the tree links of `old` (the Transform a RectTransform replaces) to this one.
        internal virtual void TakeOver(Transform old)
        {
            m_LocalPosition = old.m_LocalPosition;
            m_LocalRotation = old.m_LocalRotation;
            m_LocalScale = old.m_LocalScale;
            m_Parent = old.m_Parent;
            if (m_Parent != null)
            {
                int i = m_Parent.children.IndexOf(old);
                if (i >= 0) m_Parent.children[i] = this; else m_Parent.children.Add(this);
            }
            foreach (Transform c in old.children) { c.m_Parent = this; children.Add(c); }
            old.children.Clear();
            old.m_Parent = null;
        }

        // ---- local values ----

        public virtual Vector3 localPosition
        {
            get => m_LocalPosition;
            set => m_LocalPosition = value;
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set => m_LocalRotation = Quaternion.Normalize(value);
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set => m_LocalScale = value;
        }

        public Vector3 localEulerAngles
        {
            get => m_LocalRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        // ---- world values ----

        public Vector3 position
        {
            get => m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition);
            set => localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

        public Vector3 right
        {
            get => rotation * Vector3.right;
            set => rotation = Quaternion.FromToRotation(Vector3.right, value);
        }

        // ---- space conversions ----

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 l = localPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return m_Parent == null ? l : m_Parent.TransformPoint(l);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 q = m_Parent == null ? p : m_Parent.InverseTransformPoint(p);
            return InverseScale(Quaternion.Inverse(m_LocalRotation) * (q - localPosition), m_LocalScale);
        }

        public Vector3 TransformVector(Vector3 v)
        {
            Vector3 l = m_LocalRotation * Vector3.Scale(m_LocalScale, v);
            return m_Parent == null ? l : m_Parent.TransformVector(l);
        }

        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        private static Vector3 InverseScale(Vector3 v, Vector3 s) => new Vector3(
            s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);

        // ---- moving ----

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);

        public void Translate(Vector3 translation, Space relativeTo)
        {
            if (relativeTo == Space.World) position += translation;
            else position += TransformDirection(translation);
        }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);

        // ---- the tree ----

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_Parent != null) t = t.m_Parent;
                return t;
            }
        }

        public int childCount => children.Count;

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, null) || p.m_Destroyed) p = null;
            if (p == m_Parent) return;
            for (Transform t = p; t != null; t = t.m_Parent)
                if (t == this) { Debug.LogError("Can't set the parent of a Transform to itself or one of its children"); return; }
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            m_Parent?.children.Remove(this);
            m_Parent = p;
            if (p != null)
            {
                p.children.Add(this);
                if (gameObject != null && p.gameObject != null) gameObject.MoveToScene(p.gameObject.m_SceneHandle);
            }
            if (worldPositionStays)
            {
                rotation = wr;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(ps.x == 0f ? ws.x : ws.x / ps.x, ps.y == 0f ? ws.y : ws.y / ps.y, ps.z == 0f ? ws.z : ws.z / ps.z);
                position = wp;
            }
           
            if (gameObject != null)
            {
                Engine.ActivateTree(gameObject);
                Engine.SendMessageTo(gameObject, "OnTransformParentChanged", true);
            }
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count) throw new UnityException("Transform child out of bounds");
            return children[index];
        }

        public Transform Find(string n)
        {
            if (n == null) return null;
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform found = null;
                foreach (Transform c in t.children)
                    if (c.name == part) { found = c; break; }
                if (found == null) return null;
                t = found;
            }
            return t;
        }

        public int GetSiblingIndex() => m_Parent == null ? Engine.RootIndex(this) : m_Parent.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            // A root Transform keeps its place here, while Unity moves a root object within its
            // scene's root list.
            if (m_Parent == null) return;
            List<Transform> list = m_Parent.children;
            list.Remove(this);
            if (index < 0) index = 0;
            if (index > list.Count) index = list.Count;
            list.Insert(index, this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.m_Parent)
                if (t == parent) return true;
            return false;
        }

        public void DetachChildren()
        {
            foreach (Transform c in children.ToArray()) c.SetParent(null, true);
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        private Vector2 m_AnchoredPosition = Vector2.zero;

        internal override void TakeOver(Transform old)
        {
            base.TakeOver(old);
            m_AnchoredPosition = new Vector2(old.m_LocalPosition.x, old.m_LocalPosition.y) - AnchorReference();
        }

        private Rect ParentRect()
        {
            if (m_Parent is RectTransform p) return p.rect;
            return new Rect(0f, 0f, 0f, 0f);
        }

        // The point in the parent's space that anchoredPosition is measured from.
        private Vector2 AnchorReference()
        {
            Rect pr = ParentRect();
            return new Vector2(
                pr.xMin + pr.width * (m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x),
                pr.yMin + pr.height * (m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y));
        }

        public override Vector3 localPosition
        {
            get
            {
                if (ScreenCanvas() != null) return new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
                Vector2 r = AnchorReference();
                return new Vector3(r.x + m_AnchoredPosition.x, r.y + m_AnchoredPosition.y, m_LocalPosition.z);
            }
            set
            {
                Vector2 r = AnchorReference();
                m_AnchoredPosition = new Vector2(value.x - r.x, value.y - r.y);
                m_LocalPosition = value;
               
            }
        }

        public Vector2 anchoredPosition
        {
            get => m_AnchoredPosition;
            set => m_AnchoredPosition = value;
        }

        public Vector3 anchoredPosition3D
        {
            get => new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, m_LocalPosition.z);
            set { m_AnchoredPosition = new Vector2(value.x, value.y); m_LocalPosition.z = value.z; }
        }

        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }

        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                m_SizeDelta -= offset;
                m_AnchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                m_SizeDelta += offset;
                m_AnchoredPosition += Vector2.Scale(offset, m_Pivot);
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 size = Size();
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        // A root canvas in screen space covers the screen, centred on it.
        private Canvas ScreenCanvas()
        {
            if (m_Parent != null || gameObject == null) return null;
            Canvas canvas = gameObject.GetComponent<Canvas>();
            return canvas != null && canvas.CoversScreen ? canvas : null;
        }

        private Vector2 Size()
        {
            Canvas canvas = ScreenCanvas();
            if (canvas != null)
            {
                float f = canvas.scaleFactor <= 0f ? 1f : canvas.scaleFactor;
                return new Vector2(Screen.width / f, Screen.height / f);
            }
            Rect pr = ParentRect();
            return new Vector2(pr.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x, pr.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y);
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 sd = m_SizeDelta;
            Rect pr = ParentRect();
            float parentSize = i == 0 ? pr.width : pr.height;
            sd[i] = size - parentSize * (m_AnchorMax[i] - m_AnchorMin[i]);
            sizeDelta = sd;
        }

        /// <summary>
        /// This is private here, while in Unity GetLocalCorners is public.
        /// </summary>
        private void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4) { Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements."); return; }
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4) { Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements."); return; }
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

    }
}
