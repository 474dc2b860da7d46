/*
 * Shows and reads a creature's name through a TextMeshPro label. HideNameBar deactivates the
 * label's parent object, so the label and everything else under that parent disappear together.
 */
using TMPro;
using UnityEngine;

public class CreatureName : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _name;

    public void SetName(string creatureName)
    {
        _name.text = creatureName;
    }

    public string GetName()
    {
        return _name.text;
    }
    
    public void HideNameBar()
    {
        var parentTransform = _name.transform.parent;
        if (parentTransform != null)
        {
            parentTransform.gameObject.SetActive(false);
        }
        else
        {
            Debug.LogWarning("El componente TextMeshProUGUI no tiene un padre.");
        }
    }

}
