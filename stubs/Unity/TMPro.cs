// Part of the Unity stand-in (Unity can't be had here): TextMesh Pro's text and input field as
// data the scripts set and read. Nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516, BottomLeft = 1025, Bottom = 1026, BottomRight = 1028 }

    public abstract class TMP_Asset : ScriptableObject { }
    public class TMP_FontAsset : TMP_Asset { }

    public abstract class TMP_Text : MaskableGraphic
    {
        private string _text = "";
        public virtual string text { get => _text; set => _text = value ?? ""; }
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool enableWordWrapping { get; set; } = true;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        private string _text = "";
        private ContentType _contentType;
        private InputType _inputType;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public TMP_Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public char asteriskChar { get; set; } = '*';

        /// <summary>Setting it raises onValueChanged when it changes, as typing does.</summary>
        public string text
        {
            get => _text;
            set
            {
                value ??= "";
                if (value == _text) return;
                _text = value;
                ForceLabelUpdate();
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>Password and Pin hide the text; Custom keeps the input type set on its own.</summary>
        public ContentType contentType
        {
            get => _contentType;
            set
            {
                _contentType = value;
                if (value != ContentType.Custom)
                    _inputType = value == ContentType.Password || value == ContentType.Pin ? InputType.Password
                        : value == ContentType.Autocorrected ? InputType.AutoCorrect : InputType.Standard;
                ForceLabelUpdate();
            }
        }

        public InputType inputType
        {
            get => _inputType;
            set
            {
                _inputType = value;
                _contentType = ContentType.Custom;
                ForceLabelUpdate();
            }
        }

        /// <summary>The text as the field shows it: one asterisk a character for a password.</summary>
        internal string DisplayedText => _inputType == InputType.Password ? new string(asteriskChar, _text.Length) : _text;

        public void ForceLabelUpdate()
        {
            if (textComponent != null) textComponent.text = DisplayedText;
            if (placeholder != null) placeholder.enabled = _text.Length == 0;
        }
    }
}
