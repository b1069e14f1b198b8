// Stand-in for UnityEngine.Component (the Unity engine's base of everything attached to a GameObject).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject owner;
        internal bool placeholder;      // made by the placeholder rules (or cloned from such): its fields are filled (see Placeholders)

        /// <summary>
        /// Here field initialisers and constructors can already reach gameObject and transform.
        /// Unity raises an exception when these are called from a MonoBehaviour constructor or
        /// instance field initialiser, and asks for Awake or Start instead.
        /// </summary>
        public Component()
        {
            // AddComponent sets the owner before the constructor runs, so field initialisers can see it.
            owner = GameObject.pendingOwner;
        }

        public GameObject gameObject { get { return owner; } }

        public Transform transform { get { return ReferenceEquals(owner, null) ? null : owner.transform; } }

        internal override string GetObjectName() { return ReferenceEquals(owner, null) ? base.GetObjectName() : owner.name; }
        internal override void SetObjectName(string value) { if (ReferenceEquals(owner, null)) base.SetObjectName(value); else owner.name = value; }

        public string tag
        {
            get { return owner.tag; }
            set { owner.tag = value; }
        }

        public bool CompareTag(string tag) { return owner.CompareTag(tag); }

        public Component GetComponent(Type type) { return owner.GetComponent(type); }
        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        internal T ComponentAsIs<T>() { return owner.ComponentAsIs<T>(); }
        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
        public void GetComponents<T>(List<T> results) { owner.GetComponents(results); }
        public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return owner.GetComponentInChildren<T>(includeInactive); }
        public Component GetComponentInChildren(Type type) { return owner.GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive) { return owner.GetComponentInChildren(type, includeInactive); }
        public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return owner.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { owner.GetComponentsInChildren(includeInactive, results); }
        public void GetComponentsInChildren<T>(List<T> results) { owner.GetComponentsInChildren(false, results); }
        public Component[] GetComponentsInChildren(Type type) { return owner.GetComponentsInChildren(type, false); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return owner.GetComponentsInChildren(type, includeInactive); }
        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive) { return owner.GetComponentInParent<T>(includeInactive); }
        public Component GetComponentInParent(Type type) { return owner.GetComponentInParent(type, false); }
        public T[] GetComponentsInParent<T>() { return owner.GetComponentsInParent<T>(false); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return owner.GetComponentsInParent<T>(includeInactive); }
    }
}
