/*
 * Handles a creature's target highlight and gives access to its box collider. targetFX is a
 * GameObject that is switched on or off to show whether the creature is selected, and it can also
 * be moved onto the creature for looting. The collider is the first BoxCollider found among the
 * children in Awake.
 */
using UnityEngine;

public class CreatureInteraction : MonoBehaviour
{
    [SerializeField]
    private GameObject targetFX;
    
    private BoxCollider boxCollider;
    private void Awake()
    {
        boxCollider = GetComponentInChildren<BoxCollider>();
    }

    public void ShowTargetedCreature(bool state)
    {
        targetFX.SetActive(state);
    }

    public void DisableSelectedCreatureSprite()
    {
        targetFX.SetActive(false);
    }

    public void MoveTargetToLootPosition()
    {
        if (targetFX == null)
        {
            Debug.LogWarning("TargetFX is not assigned.");
            return;
        }

        Vector3 lootPosition = new Vector3(0, 0, -0.75f); 

        targetFX.transform.position = lootPosition;

        // The effect ends up at the creature's own position, turned 90 degrees around the X axis.
        targetFX.transform.position = gameObject.transform.position;
        Quaternion ninetyDegreesRotation = Quaternion.Euler(90, 0, 0);
        targetFX.transform.rotation = ninetyDegreesRotation;
    }

    public BoxCollider GetCollider()
    {
        return boxCollider;
    }

    public float GetCapsuleHeight()
    {
        // Returns fixed sizes: 1 when a box collider was found, and 0 with a warning otherwise.
        // The collider's real dimensions are not read.
        if (boxCollider != null)
        {
            return 1;
        }
        Debug.LogWarning("boxCollider is not found.");
        return 0;
    }

    public float GetCapsuleRadius()
    {
        if (boxCollider != null)
        {
            return 1;
        }
        Debug.LogWarning("boxCollider is not found.");
        return 0;
    }

}
