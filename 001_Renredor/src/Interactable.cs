using UnityEngine;

/// <summary>
/// Something a character can walk up to and interact with. ItemPickUp builds on it.
/// </summary>
public class Interactable : MonoBehaviour
{
    /// <summary>The character in reach, or null.</summary>
    protected Transform player;

    public virtual void Interact()
    {
        Debug.Log("Interacting with " + name);
    }

    public void OnFocused(Transform playerTransform)
    {
        player = playerTransform;
    }

    public void OnDefocused()
    {
        player = null;
    }
}
