using TMPro;
using UnityEngine;

namespace Renredor.Client.Login
{
    /// <summary>
    /// A line under a password field that tells how many more characters it needs, and nothing
    /// once it has enough.
    /// </summary>
    public class PasswordLengthCounter : MonoBehaviour
    {
        TextMeshProUGUI _text;
        int _minLength;

        public static PasswordLengthCounter AddTo(TMP_InputField field, int minLength)
        {
            var counterObject = new GameObject("Password Length - TMP", typeof(RectTransform));
            counterObject.layer = field.gameObject.layer;
            var rect = (RectTransform)counterObject.transform;
            rect.SetParent(field.transform, false);
            // Just under the field, as wide as it.
            rect.anchorMin = new Vector2(0f, 0f);
            rect.anchorMax = new Vector2(1f, 0f);
            rect.sizeDelta = new Vector2(0f, 20f);
            rect.anchoredPosition = new Vector2(0f, -14f);

            var counter = counterObject.AddComponent<PasswordLengthCounter>();
            counter._minLength = minLength;
            counter._text = counterObject.AddComponent<TextMeshProUGUI>();
            counter._text.fontSize = 14f;
            field.onValueChanged.AddListener(counter.Count);
            counter.Count(field.text);
            return counter;
        }

        void Count(string password)
        {
            int missing = _minLength - (password ?? "").Length;
            _text.text = missing <= 0 ? "" : missing == 1 ? "1 more character needed" : missing + " more characters needed";
        }
    }
}
