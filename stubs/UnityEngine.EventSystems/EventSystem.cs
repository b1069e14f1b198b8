// Stand-in for UnityEngine.EventSystems.EventSystem: holds the current selection; no input is read, so raycasts find nothing.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();
        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;

        public static EventSystem current
        {
            // With several enabled systems this gives the one enabled last; Unity gives the one
            // enabled first.
            get { return systems.Count > 0 ? systems[systems.Count - 1] : null; }
            set
            {
                int i = systems.IndexOf(value);
                if (i >= 0) { systems.RemoveAt(i); systems.Add(value); }
            }
        }

        public bool sendNavigationEvents = true;
        public int pixelDragThreshold = 10;
        public GameObject firstSelectedGameObject;

        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }
        public bool alreadySelecting { get { return m_SelectionGuard; } }

        protected override void OnEnable()
        {
            base.OnEnable();
            systems.Add(this);
        }

        protected override void OnDisable()
        {
            systems.Remove(this);
            base.OnDisable();
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard || selected == m_CurrentSelected) return;
            m_SelectionGuard = true;
            var old = m_CurrentSelected;
            if (old != null)
                foreach (var h in old.GetComponents<IDeselectHandler>()) h.OnDeselect(pointer);
            m_CurrentSelected = selected;
            if (selected != null)
                foreach (var h in selected.GetComponents<ISelectHandler>()) h.OnSelect(pointer);
            m_SelectionGuard = false;
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            // Always leaves the list empty; Unity fills it from every active raycaster and sorts
            // the hits.
            raycastResults.Clear();
        }

        public bool IsPointerOverGameObject()
        {
            return false;
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            return false;
        }
    }
}
