using UnityEngine;

/// <summary>
/// Controls the movement of NPCs (enemies) in the game.
/// </summary>
public class NpcMovement : MonoBehaviour
{
    /// <summary>
    /// Start is called on the frame when a script is enabled just before
    /// any of the Update methods are called the first time.
    /// </summary>
    private void Start()
    {
    }

    /// <summary>
    /// Update is called every frame, if the MonoBehaviour is enabled.
    /// </summary>
    private void Update()
    {
    }
}
