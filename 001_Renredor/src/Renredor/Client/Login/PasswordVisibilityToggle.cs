/*
 * Builds a button inside the given input field at runtime and wires it to swap the field between
 * the Password and Standard content types. AddTo creates the button and its label, stores the
 * field and label on the new component, hooks Flip to the click, and calls Show(false) so the
 * field and the label text start in the hidden state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Renredor.Client.Login
{
    /// <summary>
    /// A small "Show"/"Hide" button beside a password field that shows or hides what was typed.
    /// The field starts hidden.
    /// </summary>
    public class PasswordVisibilityToggle : MonoBehaviour
    {
        TMP_InputField _field;
        TextMeshProUGUI _label;

        public static PasswordVisibilityToggle AddTo(TMP_InputField field)
        {
            var buttonObject = new GameObject("Show Password - Button", typeof(RectTransform));
            buttonObject.layer = field.gameObject.layer;
            var rect = (RectTransform)buttonObject.transform;
            rect.SetParent(field.transform, false);
            // Right edge of the field, inside it.
            rect.anchorMin = new Vector2(1f, 0.5f);
            rect.anchorMax = new Vector2(1f, 0.5f);
            rect.sizeDelta = new Vector2(60f, 30f);
            // With the default centre pivot, -35 puts the 60-wide button's centre 35 left of the
            // right edge, so its own right edge sits 5 units inside the field.
            rect.anchoredPosition = new Vector2(-35f, 0f);
            buttonObject.AddComponent<Image>();

            var labelObject = new GameObject("Label - TMP", typeof(RectTransform));
            // Made a child of the button so it is laid out in the button's rect and drawn over its
            // Image.
            labelObject.transform.SetParent(rect, false);

            var toggle = buttonObject.AddComponent<PasswordVisibilityToggle>();
            toggle._field = field;
            toggle._label = labelObject.AddComponent<TextMeshProUGUI>();
            toggle._label.fontSize = 16f;
            toggle._label.alignment = TextAlignmentOptions.Center;
            buttonObject.AddComponent<Button>().onClick.AddListener(toggle.Flip);
            toggle.Show(false);
            return toggle;
        }

        void Flip()
        {
            // Reads the field's current content type rather than keeping a flag: if it is masked
            // now, show it, and the other way round.
            Show(_field.contentType == TMP_InputField.ContentType.Password);
        }

        void Show(bool visible)
        {
            _field.contentType = visible ? TMP_InputField.ContentType.Standard : TMP_InputField.ContentType.Password;
            // Redraws the field's text at once in the new content type instead of waiting for the
            // next edit.
            _field.ForceLabelUpdate();
            _label.text = visible ? "Hide" : "Show";
        }
    }
}
