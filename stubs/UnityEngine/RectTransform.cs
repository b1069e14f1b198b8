// Stand-in for UnityEngine.RectTransform (the Unity engine's UI rectangle): anchors, pivot, anchored position and
// size computed against the parent's rectangle as the engine does (no layout pass beyond that).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

        public enum Axis { Horizontal = 0, Vertical = 1 }

        Vector2 storedAnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 storedAnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 storedPivot = new Vector2(0.5f, 0.5f);
        Vector2 storedAnchoredPosition = Vector2.zero;
        Vector2 storedSizeDelta = new Vector2(100f, 100f);
        float storedZ;

        Rect ParentRect
        {
            get
            {
                RectTransform p = parentTransform as RectTransform;
                return ReferenceEquals(p, null) ? new Rect(0f, 0f, 0f, 0f) : p.rect;
            }
        }

        // where the anchored position is measured from, in the parent's local space
        Vector2 AnchorReference
        {
            get
            {
                Rect pr = ParentRect;
                float ax = storedAnchorMin.x + (storedAnchorMax.x - storedAnchorMin.x) * storedPivot.x;
                float ay = storedAnchorMin.y + (storedAnchorMax.y - storedAnchorMin.y) * storedPivot.y;
                return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
            }
        }

        internal override Vector3 GetLocalPosition()
        {
            Vector2 r = AnchorReference;
            return new Vector3(r.x + storedAnchoredPosition.x, r.y + storedAnchoredPosition.y, storedZ);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            Vector2 r = AnchorReference;
            storedAnchoredPosition = new Vector2(value.x - r.x, value.y - r.y);
            storedZ = value.z;
        }

        internal override void CopyValuesFrom(Transform other)
        {
            base.CopyValuesFrom(other);
            RectTransform r = other as RectTransform;
            if (ReferenceEquals(r, null)) return;
            storedAnchorMin = r.storedAnchorMin;
            storedAnchorMax = r.storedAnchorMax;
            storedPivot = r.storedPivot;
            storedAnchoredPosition = r.storedAnchoredPosition;
            storedSizeDelta = r.storedSizeDelta;
            storedZ = r.storedZ;
        }

        internal override void TakeOver(Transform old)
        {
            storedAnchoredPosition = Vector2.zero;
            base.TakeOver(old);
        }

        public Vector2 anchorMin { get { return storedAnchorMin; } set { Vector2 v = value; Resize(() => storedAnchorMin = v); } }
        public Vector2 anchorMax { get { return storedAnchorMax; } set { Vector2 v = value; Resize(() => storedAnchorMax = v); } }
        public Vector2 pivot { get { return storedPivot; } set { Vector2 v = value; Resize(() => storedPivot = v); } }
        public Vector2 anchoredPosition { get { return storedAnchoredPosition; } set { storedAnchoredPosition = value; } }
        public Vector2 sizeDelta { get { return storedSizeDelta; } set { Vector2 v = value; Resize(() => storedSizeDelta = v); } }

        public Vector3 anchoredPosition3D
        {
            get { return new Vector3(storedAnchoredPosition.x, storedAnchoredPosition.y, storedZ); }
            set { storedAnchoredPosition = new Vector2(value.x, value.y); storedZ = value.z; }
        }

        public Vector2 offsetMin
        {
            get
            {
                return new Vector2(storedAnchoredPosition.x - storedSizeDelta.x * storedPivot.x,
                                   storedAnchoredPosition.y - storedSizeDelta.y * storedPivot.y);
            }
            set { Vector2 v = value; Resize(() => SetOffsetMin(v)); }
        }

        void SetOffsetMin(Vector2 value)
        {
            Vector2 change = new Vector2(value.x - offsetMin.x, value.y - offsetMin.y);
            storedSizeDelta = new Vector2(storedSizeDelta.x - change.x, storedSizeDelta.y - change.y);
            storedAnchoredPosition = new Vector2(storedAnchoredPosition.x + change.x * (1f - storedPivot.x),
                                                 storedAnchoredPosition.y + change.y * (1f - storedPivot.y));
        }

        public Vector2 offsetMax
        {
            get
            {
                return new Vector2(storedAnchoredPosition.x + storedSizeDelta.x * (1f - storedPivot.x),
                                   storedAnchoredPosition.y + storedSizeDelta.y * (1f - storedPivot.y));
            }
            set { Vector2 v = value; Resize(() => SetOffsetMax(v)); }
        }

        void SetOffsetMax(Vector2 value)
        {
            Vector2 change = new Vector2(value.x - offsetMax.x, value.y - offsetMax.y);
            storedSizeDelta = new Vector2(storedSizeDelta.x + change.x, storedSizeDelta.y + change.y);
            storedAnchoredPosition = new Vector2(storedAnchoredPosition.x + change.x * storedPivot.x,
                                                 storedAnchoredPosition.y + change.y * storedPivot.y);
        }

        static int resizeDepth;

        // Runs a change; each RectTransform of this subtree whose rect it changed gets OnRectTransformDimensionsChange
        // (only those with a listener are watched). With no change given, all listeners of the subtree are told.
        void Resize(Action change)
        {
            List<KeyValuePair<RectTransform, Rect>> watched = null;
            if (resizeDepth < 8 && !ReferenceEquals(owner, null)) watched = Listeners(this, null);
            if (change != null) change();
            if (watched == null || watched.Count == 0) return;
            resizeDepth++;
            try
            {
                foreach (KeyValuePair<RectTransform, Rect> w in watched)
                    if (change == null || w.Key.rect != w.Value) EngineLoop.DimensionsChanged(w.Key.owner);
            }
            finally { resizeDepth--; }
        }

        static List<KeyValuePair<RectTransform, Rect>> Listeners(Transform t, List<KeyValuePair<RectTransform, Rect>> list)
        {
            RectTransform rt = t as RectTransform;
            if (!ReferenceEquals(rt, null) && EngineLoop.ListensForDimensions(rt.owner))
            {
                if (list == null) list = new List<KeyValuePair<RectTransform, Rect>>();
                list.Add(new KeyValuePair<RectTransform, Rect>(rt, rt.rect));
            }
            foreach (Transform c in t.children) list = Listeners(c, list);
            return list;
        }

        internal void NotifyIfResized(Action change) { Resize(change); }

        public Rect rect
        {
            get
            {
                Rect pr = ParentRect;
                float w = pr.width * (storedAnchorMax.x - storedAnchorMin.x) + storedSizeDelta.x;
                float h = pr.height * (storedAnchorMax.y - storedAnchorMin.y) + storedSizeDelta.y;
                return new Rect(-storedPivot.x * w, -storedPivot.y * h, w, h);
            }
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
                return;
            }
            Rect r = rect;
            fourCornersArray[0] = PointToWorld(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = PointToWorld(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = PointToWorld(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = PointToWorld(new Vector3(r.xMax, r.yMin, 0f));
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            Resize(() => SetInsetAndSize(edge, inset, size));
        }

        void SetInsetAndSize(Edge edge, float inset, float size)
        {
            int axis = (edge == Edge.Top || edge == Edge.Bottom) ? 1 : 0;
            bool fromEnd = edge == Edge.Top || edge == Edge.Right;
            float anchor = fromEnd ? 1f : 0f;
            Vector2 min = storedAnchorMin, max = storedAnchorMax, delta = storedSizeDelta, pos = storedAnchoredPosition;
            min[axis] = anchor;
            max[axis] = anchor;
            delta[axis] = size;
            pos[axis] = fromEnd ? -inset - size * (1f - storedPivot[axis]) : inset + size * storedPivot[axis];
            storedAnchorMin = min;
            storedAnchorMax = max;
            storedSizeDelta = delta;
            storedAnchoredPosition = pos;
        }
    }
}
