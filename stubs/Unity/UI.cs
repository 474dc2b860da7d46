// Part of the Unity stand-in (Unity can't be had here): the uGUI components as data the scripts set
// and read, with their events, toggle groups and the canvas. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }

        /// <summary>The topmost canvas among this one and its parents.</summary>
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                    if (t.GetComponent<Canvas>() is Canvas c && c != null) root = c;
                return root;
            }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public virtual bool raycastTarget { get; set; } = true;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color disabledColor { get; set; }
        public static ColorBlock defaultColorBlock => new ColorBlock { normalColor = Color.white, disabledColor = new Color(0.784f, 0.784f, 0.784f, 0.5f) };
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Graphic targetGraphic { get; set; }

        /// <summary>Interactable, and no CanvasGroup above it says otherwise.</summary>
        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !g.interactable) return false;
            return true;
        }

        public virtual void Select() => EventSystem.current?.SetSelectedGameObject(gameObject);
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        internal static readonly List<Toggle> All = new List<Toggle>();
        public ToggleEvent onValueChanged = new ToggleEvent();
        private bool _isOn;
        private ToggleGroup _group;

        internal override void OnAttached() => All.Add(this);
        internal override void OnRemoved() => All.Remove(this);

        public ToggleGroup group
        {
            get => _group;
            set
            {
                _group = value;
                if (_isOn) SwitchOthersOff();
            }
        }

        /// <summary>Raises onValueChanged when it changes; turning on turns the rest of its group off.</summary>
        public bool isOn
        {
            get => _isOn;
            set
            {
                if (_isOn == value) return;
                _isOn = value;
                if (value) SwitchOthersOff();
                onValueChanged.Invoke(value);
            }
        }

        private void SwitchOthersOff()
        {
            if (_group == null || !isActiveAndEnabled) return;
            foreach (Toggle other in _group.Toggles().ToList())
                if (other != this) other.isOn = false;
        }

        /// <summary>A click: flips it, except the one toggle on in a group that may not be switched off.</summary>
        internal void Press()
        {
            // Unlike Unity's click handling, Press does not check IsInteractable or whether the
            // toggle is active before flipping it.
            if (_isOn && _group != null && !_group.allowSwitchOff) return;
            isOn = !_isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff { get; set; }

        internal IEnumerable<Toggle> Toggles() => Toggle.All.Where(t => t.group == this && !t._destroyed && t.isActiveAndEnabled);
        public IEnumerable<Toggle> ActiveToggles() => Toggles().Where(t => t.isOn);
        public bool AnyTogglesOn() => ActiveToggles().Any();
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        private float _value, _min, _max = 1f;

        public float minValue { get => _min; set { _min = value; this.value = _value; } }
        public float maxValue { get => _max; set { _max = value; this.value = _value; } }

        /// <summary>Kept within minValue..maxValue; onValueChanged when it changes.</summary>
        public float value
        {
            get => _value;
            set
            {
                float v = Mathf.Clamp(value, _min, _max);
                if (v == _value) return;
                _value = v;
                onValueChanged.Invoke(v);
            }
        }

        public float normalizedValue
        {
            get => _max == _min ? 0f : (_value - _min) / (_max - _min);
            set => this.value = _min + (_max - _min) * value;
        }
    }
}
