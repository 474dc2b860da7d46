/*
 * Shows one character entry as a toggle card. ConfigureCharacterSelect stores the data and fills
 * the three labels. Start wires the toggle so that switching it on reports this card to the
 * CharacterSelectManager singleton, and switching it off reports null, letting the manager keep a
 * single card selected.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CharacterCard : MonoBehaviour
{
    #region Object References
    [Header("Configuration")]
    [SerializeField] private TextMeshProUGUI characterName;
    [SerializeField] private TextMeshProUGUI characterGender;
    [SerializeField] private TextMeshProUGUI characterLevel;
    [SerializeField] private Toggle characterToggle;
    #endregion

    #region Configuration
    public CharacterSelect CharacterCardLoad { get; private set; }
    /// <summary>
    /// Read-only alias of CharacterCardLoad; both return the data given to
    /// ConfigureCharacterSelect, or null before it is called.
    /// </summary>
    public CharacterSelect CharacterSelect { get { return CharacterCardLoad; } }
    public Toggle CharacterToggle { get { return characterToggle; } }
    #endregion
    #region Unity Methods
    private void Start()
    {
        if (characterToggle != null)
        {
            characterToggle.onValueChanged.AddListener(OnToggleValueChanged);
        }
        else
        {
            Debug.LogError("CharacterToggle is not assigned in the inspector!");
        }
    }
    #endregion

    public void ConfigureCharacterSelect(CharacterSelect characterSelect)
    {
        CharacterCardLoad = characterSelect;

        characterName.text = characterSelect.name;
        characterGender.text = characterSelect.gender;
        characterLevel.text = characterSelect.level.ToString();

    }

    public void SelectCharacter()
    {

    }
    private void OnToggleValueChanged(bool isOn)
    {
        if (isOn)
        {
            CharacterSelectManager.Instance.OnCharacterCardSelected(this);
        }
        else
        {
            // Null clears the manager's selection. When the manager itself unticks this card in
            // favour of another, its later assignment replaces this null.
            CharacterSelectManager.Instance.OnCharacterCardSelected(null);
        }
    }
}
