/*
 * Stores the player id string that PlayerAnimator reads for network requests.
 */
using UnityEngine;

public class PlayerId : MonoBehaviour
{
    [SerializeField] private string playerId;

    public void SetPlayerId(string playerId)
    {
        this.playerId = playerId;
    }

    public string GetPlayerId()
    {
        return playerId;
    }
}
