// Plain stand-in for Unity's Transform and RectTransform, written for this port: the parent/child hierarchy,
// sibling order and plain transform math (local/world position, rotation, scale; anchored UI rectangles).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        private readonly List<Transform> _children = new List<Transform>();
        private Transform _parent;
        private Vector3 _localPosition = Vector3.zero;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        internal Transform()
        {
        }

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value, true); }
        }

        public int childCount
        {
            get { return _children.Count; }
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= _children.Count)
            {
                throw new UnityException("Transform child out of bounds");
            }
            return _children[index];
        }

        internal Transform[] ChildrenSnapshot()
        {
            return _children.ToArray();
        }

        public Transform Find(string n)
        {
            string[] parts = n.Split('/');
            Transform current = this;
            foreach (string part in parts)
            {
                Transform next = null;
                foreach (Transform c in current._children)
                {
                    if (c.name == part)
                    {
                        next = c;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        internal bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t._parent)
            {
                if (t == parent)
                {
                    return true;
                }
            }
            return false;
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent)
            {
                return;
            }
            if (p != null && p.IsChildOf(this))
            {
                Debug.LogError("Cannot make a Transform a child of itself or of its own children.");
                return;
            }
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            SetParentLocal(p);
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 parentScale = p != null ? p.lossyScale : Vector3.one;
                _localScale = new Vector3(Div(worldScale.x, parentScale.x), Div(worldScale.y, parentScale.y), Div(worldScale.z, parentScale.z));
            }
            bool nowActive = gameObject.activeInHierarchy;
            if (!wasActive && nowActive)
            {
                gameObject.Activate();
            }
            else if (wasActive && !nowActive)
            {
                gameObject.Deactivate();
            }
        }

        internal void SetParentLocal(Transform p)
        {
            if (_parent != null)
            {
                _parent._children.Remove(this);
            }
            _parent = p;
            if (p != null)
            {
                p._children.Add(this);
                if (!(gameObject.OwnerScene == p.gameObject.OwnerScene))
                {
                    gameObject.MoveToScene(p.gameObject.OwnerScene);
                }
            }
        }

        private static float Div(float a, float b)
        {
            return b == 0f ? a : a / b;
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            if (_parent != null)
            {
                SetSiblingIndex(_parent._children.Count - 1);
            }
        }

        /// <summary>
        /// A root transform, having no parent, keeps its place in this stub, while Unity reorders
        /// root objects within their scene.
        /// </summary>
        public void SetSiblingIndex(int index)
        {
            if (_parent == null)
            {
                return;
            }
            List<Transform> siblings = _parent._children;
            siblings.Remove(this);
            index = Mathf.Clamp(index, 0, siblings.Count);
            siblings.Insert(index, this);
        }

        /// <summary>
        /// Root transforms give 0 here, whereas Unity gives their index among the scene's root
        /// objects.
        /// </summary>
        internal int GetSiblingIndex()
        {
            return _parent != null ? _parent._children.IndexOf(this) : 0;
        }

        internal void CopyLocalTo(Transform other)
        {
            other._localPosition = _localPosition;
            other._localRotation = _localRotation;
            other._localScale = _localScale;
            RectTransform from = this as RectTransform;
            RectTransform to = other as RectTransform;
            if (from != null && to != null)
            {
                from.CopyRectTo(to);
            }
        }

        // ---- local values ----

        public Vector3 localPosition
        {
            get { return _localPosition; }
            set { _localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return _localRotation; }
            set { _localRotation = Quaternion.Normalize(value); }
        }

        public Vector3 localScale
        {
            get { return _localScale; }
            set { _localScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return _localRotation.eulerAngles; }
            set { _localRotation = Quaternion.Euler(value); }
        }

        // ---- world values ----

        public Vector3 position
        {
            get { return _parent != null ? _parent.TransformPoint(_localPosition) : _localPosition; }
            set { _localPosition = _parent != null ? _parent.InverseTransformPoint(value) : value; }
        }

        public Quaternion rotation
        {
            get { return _parent != null ? _parent.rotation * _localRotation : _localRotation; }
            set { localRotation = _parent != null ? Quaternion.Inverse(_parent.rotation) * value : value; }
        }

        public Vector3 lossyScale
        {
            get { return _parent != null ? Vector3.Scale(_parent.lossyScale, _localScale) : _localScale; }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 inParent = _localPosition + _localRotation * Vector3.Scale(_localScale, p);
            return _parent != null ? _parent.TransformPoint(inParent) : inParent;
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = _parent != null ? _parent.InverseTransformPoint(p) : p;
            Vector3 v = Quaternion.Inverse(_localRotation) * (inParent - _localPosition);
            return new Vector3(Div(v.x, _localScale.x), Div(v.y, _localScale.y), Div(v.z, _localScale.z));
        }

        public Vector3 TransformVector(Vector3 v)
        {
            Vector3 inParent = _localRotation * Vector3.Scale(_localScale, v);
            return _parent != null ? _parent.TransformVector(inParent) : inParent;
        }

        public Vector3 InverseTransformVector(Vector3 v)
        {
            Vector3 inParent = _parent != null ? _parent.InverseTransformVector(v) : v;
            Vector3 r = Quaternion.Inverse(_localRotation) * inParent;
            return new Vector3(Div(r.x, _localScale.x), Div(r.y, _localScale.y), Div(r.z, _localScale.z));
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        private Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 _sizeDelta = new Vector2(100f, 100f);
        private Vector2 _pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform()
        {
        }

        internal void CopyRectTo(RectTransform other)
        {
            other._anchorMin = _anchorMin;
            other._anchorMax = _anchorMax;
            other._sizeDelta = _sizeDelta;
            other._pivot = _pivot;
        }

        private Rect ParentRect
        {
            get
            {
                RectTransform p = parent as RectTransform;
                return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
            }
        }

        /// <summary>Where the anchored position is measured from, in the parent's local space.</summary>
        private Vector2 AnchorReference
        {
            get
            {
                Rect pr = ParentRect;
                return new Vector2(
                    pr.xMin + pr.width * Mathf.LerpUnclamped(_anchorMin.x, _anchorMax.x, _pivot.x),
                    pr.yMin + pr.height * Mathf.LerpUnclamped(_anchorMin.y, _anchorMax.y, _pivot.y));
            }
        }

        public Rect rect
        {
            get
            {
                Rect pr = ParentRect;
                float w = _sizeDelta.x + pr.width * (_anchorMax.x - _anchorMin.x);
                float h = _sizeDelta.y + pr.height * (_anchorMax.y - _anchorMin.y);
                return new Rect(-_pivot.x * w, -_pivot.y * h, w, h);
            }
        }

        public Vector2 anchorMin
        {
            get { return _anchorMin; }
            set
            {
                Vector2 ap = anchoredPosition;
                _anchorMin = value;
                anchoredPosition = ap;
            }
        }

        public Vector2 anchorMax
        {
            get { return _anchorMax; }
            set
            {
                Vector2 ap = anchoredPosition;
                _anchorMax = value;
                anchoredPosition = ap;
            }
        }

        public Vector2 pivot
        {
            get { return _pivot; }
            set
            {
                Vector2 ap = anchoredPosition;
                _pivot = value;
                anchoredPosition = ap;
            }
        }

        public Vector2 sizeDelta
        {
            get { return _sizeDelta; }
            set { _sizeDelta = value; }
        }

        public Vector2 anchoredPosition
        {
            get
            {
                Vector3 lp = localPosition;
                Vector2 reference = AnchorReference;
                return new Vector2(lp.x - reference.x, lp.y - reference.y);
            }
            set
            {
                Vector2 reference = AnchorReference;
                localPosition = new Vector3(value.x + reference.x, value.y + reference.y, localPosition.z);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Rect pr = ParentRect;
            float parentSize = i == 0 ? pr.width : pr.height;
            Vector2 sd = _sizeDelta;
            sd[i] = size - parentSize * (_anchorMax[i] - _anchorMin[i]);
            _sizeDelta = sd;
        }
    }
}
