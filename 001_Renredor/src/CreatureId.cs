/*
 * Stores the creature's identifier string, which CreatureAnimator attaches to every animation
 * request it sends.
 */
using UnityEngine;

public class CreatureId : MonoBehaviour
{
    [SerializeField]
    private string creatureId;

    public void SetCreatureId(string creatureId)
    {
        this.creatureId = creatureId;
    }
    public string GetCreatureId()
    {
        return this.creatureId;
    }
}
