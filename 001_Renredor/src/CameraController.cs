/*
 * Keeps the camera at a fixed offset from the local player and at a fixed rotation. The target
 * comes from the PlayersManager event, which is subscribed only while enabled; until it arrives,
 * LateUpdate leaves the camera where it is.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    // Target to follow
    private Transform playerTransform;

    [Header("Posición de Desplazamiento")]
    [SerializeField]
    private Vector3 offsetPosition;

    [Header("Rotación Fija")]
    [SerializeField]
    private Vector3 fixedRotation;

    /// <summary>
    /// Runs after every Update of the frame, so the target has already moved when the camera
    /// follows it.
    /// </summary>
    void LateUpdate()
    {
        if (playerTransform != null)
        {
            transform.position = playerTransform.position + offsetPosition;
            transform.rotation = Quaternion.Euler(fixedRotation);
        }
    }

    void OnEnable()
    {
        PlayersManager.OnLocalPlayerReady += SetTarget;
    }

    void OnDisable()
    {
        PlayersManager.OnLocalPlayerReady -= SetTarget;
    }

    private void SetTarget(Transform targetTransform)
    {
        playerTransform = targetTransform;
    }
}
