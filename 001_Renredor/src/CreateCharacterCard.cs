/*
 * Shows the new-character card. Clicking it loads the character creation scene, and
 * SetLimitReached, called by the manager right after instantiation, switches it between its normal
 * and its full state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Display the "New Character" button in the character selection list.

public class CreateCharacterCard : MonoBehaviour
{
    [SerializeField] private Button _createCharacterButton;
    [SerializeField] private TextMeshProUGUI _createCharacterText;
    
    private string _normalText;

    [SerializeField]
    private string _limitText = "Max. {0} characters";

    [SerializeField, Range(0, 1f)]
    private float _disabledAlpha = 0.4f;

    #region Unity Methods  
    private void Start()
    {
        if (_createCharacterButton != null)
        {
            _createCharacterButton.onClick.AddListener(OnCreateCharacterButtonClick);
        }
        else
        {
            Debug.LogError("Login button is not assigned!");
        }
    }
    #endregion

    public void SetLimitReached(bool limitReached, int maxCharacters)
    {
        if (_createCharacterButton != null)
        {
            _createCharacterButton.interactable = !limitReached;
            var colors = _createCharacterButton.colors;
            // The disabled colour copies the normal one so the button itself shows no tint; the
            // dimming comes only from the CanvasGroup alpha set below.
            colors.disabledColor = colors.normalColor;
            _createCharacterButton.colors = colors;
        }

        var canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            // Added on demand so the alpha also works on prefabs without a CanvasGroup.
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }

        canvasGroup.alpha = limitReached ? _disabledAlpha : 1;

        if (_createCharacterText == null)
        {
            _createCharacterText = GetComponentInChildren<TextMeshProUGUI>(true);
        }
        if (_createCharacterText != null)
        {
            // Captured on the first call, before any overwrite, so the original label can come
            // back when the limit is lifted.
            if (_normalText == null)
            {
                _normalText = _createCharacterText.text;
            }

            // Example: maxCharacters 5 turns the default text into Max. 5 characters.
            _createCharacterText.text = limitReached
                ? _limitText.Replace("{0}", maxCharacters.ToString())
                : _normalText;
        }
    }

    // When the player clicks on the 'New Character Button'.
    private void OnCreateCharacterButtonClick()
    {
        Debug.Log("CreateCharacter.");

        SceneManager.LoadScene("01_CreateCharacter");
    }

}
