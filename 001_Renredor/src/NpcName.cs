using TMPro;
using UnityEngine;

/// <summary>
/// Component responsible for managing the name of an enemy NPC.
/// </summary>
public class NpcName : MonoBehaviour
{
    #region Serialized Fields

    [SerializeField]
    private TextMeshProUGUI _username;

    #endregion Serialized Fields

    #region Public Methods

    /// <summary>
    /// Sets the character's name.
    /// </summary>
    /// <param name="characterName">The character's name to set.</param>
    public void SetName(string characterName)
    {
        // characterName must not be null, since ToString is called on it.
        _username.text = characterName.ToString();
    }

    /// <summary>
    /// Gets the character's name.
    /// </summary>
    /// <returns>The character's name.</returns>
    public string GetName()
    {
        return _username.text;
    }

    /// <summary>
    /// Hides the name bar of the character.
    /// </summary>
    public void HideNameBar()
    {
        // Hides the text's direct parent, and the name bar with it; the text object itself stays
        // active.
        Transform grandParent = _username.transform.parent;

        if (grandParent != null)
        {
            grandParent.gameObject.SetActive(false);
        }
        else
        {
            Debug.LogWarning("El componente TextMeshProUGUI no tiene un padre.");
        }
    }

    #endregion Public Methods
}
