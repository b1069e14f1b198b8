// Stand-in for UnityEngine.Transform (the Unity engine's position, rotation, scale and parent/child hierarchy).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 storedLocalPosition = Vector3.zero;
        Quaternion storedLocalRotation = Quaternion.identity;
        Vector3 storedLocalScale = Vector3.one;

        // RectTransform keeps its position as anchoredPosition and overrides these two.
        internal virtual Vector3 GetLocalPosition() { return storedLocalPosition; }
        internal virtual void SetLocalPosition(Vector3 value) { storedLocalPosition = value; }

        internal virtual void CopyValuesFrom(Transform other)
        {
            storedLocalPosition = other.storedLocalPosition;
            storedLocalRotation = other.storedLocalRotation;
            storedLocalScale = other.storedLocalScale;
        }

        internal virtual void TakeOver(Transform old)
        {
            SetLocalPosition(old.GetLocalPosition());
            storedLocalRotation = old.storedLocalRotation;
            storedLocalScale = old.storedLocalScale;
            parentTransform = old.parentTransform;
            if (!ReferenceEquals(parentTransform, null))
            {
                int i = parentTransform.children.IndexOf(old);
                if (i >= 0) parentTransform.children[i] = this;
            }
            children.AddRange(old.children);
            foreach (Transform c in children) c.parentTransform = this;
            old.children.Clear();
            old.parentTransform = null;
        }

        public Vector3 localPosition
        {
            get { return GetLocalPosition(); }
            set { SetLocalPosition(value); }
        }

        public Quaternion localRotation
        {
            get { return storedLocalRotation; }
            set { storedLocalRotation = value; }
        }

        public Vector3 localScale
        {
            get { return storedLocalScale; }
            set { storedLocalScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return storedLocalRotation.eulerAngles; }
            set { storedLocalRotation = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return ReferenceEquals(parentTransform, null) ? GetLocalPosition() : parentTransform.PointToWorld(GetLocalPosition()); }
            set { SetLocalPosition(ReferenceEquals(parentTransform, null) ? value : parentTransform.InverseTransformPoint(value)); }
        }

        public Quaternion rotation
        {
            get { return ReferenceEquals(parentTransform, null) ? storedLocalRotation : parentTransform.rotation * storedLocalRotation; }
            set { storedLocalRotation = ReferenceEquals(parentTransform, null) ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get { return ReferenceEquals(parentTransform, null) ? storedLocalScale : Vector3.Scale(parentTransform.lossyScale, storedLocalScale); }
        }

        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        // a point in this transform's local space to world space
        internal Vector3 PointToWorld(Vector3 p)
        {
            Vector3 inParent = GetLocalPosition() + storedLocalRotation * Vector3.Scale(storedLocalScale, p);
            return ReferenceEquals(parentTransform, null) ? inParent : parentTransform.PointToWorld(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 worldPoint)
        {
            Vector3 inParent = ReferenceEquals(parentTransform, null) ? worldPoint : parentTransform.InverseTransformPoint(worldPoint);
            Vector3 p = Quaternion.Inverse(storedLocalRotation) * (inParent - GetLocalPosition());
            return new Vector3(Divide(p.x, storedLocalScale.x), Divide(p.y, storedLocalScale.y), Divide(p.z, storedLocalScale.z));
        }

        static float Divide(float a, float b) { return b == 0f ? 0f : a / b; }

        public Vector3 TransformVector(Vector3 vector) { return PointToWorld(vector) - PointToWorld(Vector3.zero); }

        public Vector3 InverseTransformVector(Vector3 vector) { return InverseTransformPoint(vector) - InverseTransformPoint(Vector3.zero); }

        public void Translate(Vector3 translation) { position = position + rotation * translation; }

        public void Rotate(Vector3 axis, float angle) { storedLocalRotation = storedLocalRotation * Quaternion.AngleAxis(angle, axis); }

        // ---- hierarchy ----

        public Transform parent
        {
            get { return parentTransform; }
            // Unlike Unity, no warning is logged when this setter changes the parent of a
            // RectTransform.
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (!ReferenceEquals(t.parentTransform, null)) t = t.parentTransform;
                return t;
            }
        }

        public void SetParent(Transform parent) { SetParent(parent, true); }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (ReferenceEquals(newParent, parentTransform)) return;
            for (Transform t = newParent; !ReferenceEquals(t, null); t = t.parentTransform)
                if (ReferenceEquals(t, this)) { Debug.LogError("SetParent: a transform can't be its own ancestor"); return; }
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            Transform oldParent = parentTransform;
            if (!ReferenceEquals(oldParent, null)) oldParent.children.Remove(this);
            parentTransform = newParent;
            if (!ReferenceEquals(newParent, null))
            {
                newParent.children.Add(this);
                if (newParent.owner.dontDestroyOnLoad) owner.dontDestroyOnLoad = true;
            }
            if (worldPositionStays)
            {
                rotation = worldRot;
                Vector3 ps = ReferenceEquals(newParent, null) ? Vector3.one : newParent.lossyScale;
                storedLocalScale = new Vector3(Divide(worldScale.x, ps.x), Divide(worldScale.y, ps.y), Divide(worldScale.z, ps.z));
                position = worldPos;
            }
            EngineLoop.OnParentChanged(this, oldParent);
        }

        public int childCount { get { return children.Count; } }

        // On a placeholder, a child the game's code indexes is one its prefab held: blank children up to it.
        public Transform GetChild(int index)
        {
            if (owner.placeholder && index >= children.Count) Placeholders.HeldChildren(this, index + 1);
            if (index < 0 || index >= children.Count) throw new UnityException("Transform child out of bounds");
            return children[index];
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0 || part == ".") continue;
                if (part == "..") { t = t.parentTransform; if (ReferenceEquals(t, null)) return null; continue; }
                Transform found = null;
                foreach (Transform c in t.children)
                    if (c.owner.name == part) { found = c; break; }
                if (ReferenceEquals(found, null) && t.owner.placeholder && part != "..") found = Placeholders.HeldChild(t, part);
                if (ReferenceEquals(found, null)) return null;
                t = found;
            }
            return t;
        }

        public int GetSiblingIndex()
        {
            return ReferenceEquals(parentTransform, null) ? EngineLoop.RootIndex(owner) : parentTransform.children.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            // A root object keeps its order here, while Unity also reorders the root objects of a
            // scene.
            if (ReferenceEquals(parentTransform, null)) return;
            List<Transform> list = parentTransform.children;
            list.Remove(this);
            if (index < 0) index = 0;
            if (index > list.Count) index = list.Count;
            list.Insert(index, this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }

        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
    }
}
