// Stand-in for Unity's UnityEngine.EventSystems.EventSystem: the current system, the selected object; UI ray casts hit nothing.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// The last enabled system is current. Selection sends OnDeselect to the object losing it. Nothing is drawn, so UI ray casts find nothing.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        /// <summary>
        /// Here the most recently enabled system is current; in Unity the first enabled one stays
        /// current until current is set.
        /// </summary>
        private static readonly List<EventSystem> _systems = new List<EventSystem>();
        private GameObject _selected;
        private bool _selecting;

        public static EventSystem current
        {
            get { return _systems.Count > 0 ? _systems[_systems.Count - 1] : null; }
        }

        [SerializeField]
        private int m_DragThreshold = 10;

        public int pixelDragThreshold
        {
            get { return m_DragThreshold; }
            set { m_DragThreshold = value; }
        }

        public GameObject currentSelectedGameObject
        {
            get { return _selected; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _systems.Remove(this);
            _systems.Add(this);
        }

        protected override void OnDisable()
        {
            _systems.Remove(this);
            base.OnDisable();
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (_selecting || selected == _selected)
                return;

            _selecting = true;
            var eventData = new BaseEventData(this);
            if (_selected != null)
            {
                foreach (var handler in _selected.GetComponents<IDeselectHandler>())
                    handler.OnDeselect(eventData);
            }
            // Unlike Unity, the newly selected object is sent no OnSelect, and a nested call
            // returns silently instead of logging an error.
            _selected = selected;
            _selecting = false;
        }

        public bool IsPointerOverGameObject()
        {
            return false;
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            return false;
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
        }
    }
}
