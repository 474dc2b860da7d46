// Part of the Unity stand-in (Unity can't be had here): the event system. Nothing has a screen
// layout, so the pointer is over a UI object only while the console's `click` presses it.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public abstract class AbstractEventData { }

    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> _enabled = new List<EventSystem>();
        private static GameObject _pressed;
        private static Vector3 _pressedAt;
        [NonSerialized] private GameObject _selected;

        /// <summary>The last enabled event system.</summary>
        public static EventSystem current
        {
            get => _enabled.Count > 0 ? _enabled[_enabled.Count - 1] : null;
            set
            {
                _enabled.Remove(value);
                if (value != null) _enabled.Add(value);
            }
        }

        private void OnEnable() => current = this;
        private void OnDisable() => _enabled.Remove(this);

        public GameObject currentSelectedGameObject => _selected;

        /// <summary>Selects go; the Selectables of the one selected before are told OnDeselect.</summary>
        public void SetSelectedGameObject(GameObject go)
        {
            if (_selected == go) return;
            GameObject before = _selected;
            _selected = go;
            if (before != null)
                foreach (Selectable s in before.GetComponents<Selectable>()) s.OnDeselect(new BaseEventData(this));
        }

        /// <summary>Presses the mouse on a UI object: the pointer is over it while that press lasts.</summary>
        internal static void Press(GameObject go, Vector2 screenPosition)
        {
            Input.Click(screenPosition);
            _pressed = go;
            _pressedAt = Input.mousePosition;
        }

        /// <summary>A press anywhere else: over no UI.</summary>
        internal static void Release() => _pressed = null;

        private static GameObject PointerTarget =>
            _pressed != null && _pressed.activeInHierarchy && Input.GetMouseButtonDown(0) && Input.mousePosition == _pressedAt ? _pressed : null;

        public bool IsPointerOverGameObject() => PointerTarget != null;

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            if (PointerTarget is GameObject hit) raycastResults.Add(new RaycastResult { gameObject = hit });
        }
    }
}
