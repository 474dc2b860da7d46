using UnityEngine;

/// <summary>
/// Handles interactions with items in the world, enabling pickup functionality.
/// </summary>
public class ItemPickUp : Interactable
{
    public Item item;

    /// <summary>
    /// Overrides the interact logic to handle pickup specifics.
    /// </summary>
    public override void Interact()
    {
        // The base interaction runs before the pickup, and the pickup destroys this object.
        base.Interact();
        PickUp();
    }

    /// <summary>
    /// Picks up the item and removes its object from the world.
    /// </summary>
    private void PickUp()
    {
        Debug.Log("Picking up item " + item.name);
        // Destroys the world object only; the Item asset it references is untouched.
        Destroy(gameObject);
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only colliders tagged Character change focus.
        if (other.CompareTag("Character"))
        {
            OnFocused(other.transform);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Character"))
        {
            OnDefocused();
        }
    }
}
