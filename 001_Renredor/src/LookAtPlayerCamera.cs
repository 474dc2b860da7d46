/*
 * Turns this object after each frame's movement so it faces the same way as the camera found at
 * start, keeping it aligned with the view.
 */
using UnityEngine;

public class LookAtPlayerCamera : MonoBehaviour
{
    [SerializeField] private Camera playerCamera;

    private void Start()
    {
        playerCamera = FindObjectOfType<Camera>();

        if (playerCamera == null)
        {
            Debug.LogError("No se pudo encontrar la cámara del jugador.");
        }
    }

    private void LateUpdate()
    {
        if (playerCamera != null)
        {
            transform.LookAt(transform.position + playerCamera.transform.forward);
        }
    }
}
