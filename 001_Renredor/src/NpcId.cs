using UnityEngine;

/// <summary>
/// Represents the unique identifier for an enemy NPC.
/// </summary>
public class NpcId : MonoBehaviour
{
    #region Serialized Fields

    /// <summary>
    /// The unique identifier of the enemy NPC.
    /// </summary>
    [SerializeField]
    private string npcId;

    #endregion Serialized Fields

    #region Public Methods

    /// <summary>
    /// Sets the unique identifier of the enemy NPC.
    /// </summary>
    /// <param name="npcId">The unique identifier of the enemy NPC.</param>
    public void SetNpcId(string npcId)
    {
        // NpcAnimator sends this id with every animation request to the server.
        this.npcId = npcId;
    }

    /// <summary>
    /// Gets the unique identifier of the enemy NPC.
    /// </summary>
    /// <returns>The unique identifier of the enemy NPC.</returns>
    public string GetNpcId()
    {
        return npcId;
    }

    #endregion Public Methods
}
