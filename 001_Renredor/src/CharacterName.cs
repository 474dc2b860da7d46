using TMPro;
using UnityEngine;

/// <summary>
/// The name shown over a player character; the twin of NpcName.
/// </summary>
public class CharacterName : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _username;

    public void SetName(string characterName)
    {
        _username.text = characterName;
    }

    public string GetName()
    {
        return _username.text;
    }

    /// <summary>
    /// Hides the text's direct parent, the name bar; the text object itself stays active.
    /// </summary>
    public void HideNameBar()
    {
        Transform bar = _username.transform.parent;
        if (bar != null)
        {
            bar.gameObject.SetActive(false);
        }
    }
}
