/*
 * Hides what enters this trigger while keeping its shadows. On enter, renderers under the other
 * collider switch to shadows-only and tagged creatures or characters lose their canvas. On exit,
 * shadows are turned back on, the canvas is re-enabled and any CreatureUI child is reactivated.
 * LateUpdate pins the world rotation to the one captured at Start, so a turning parent never
 * rotates the trigger.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class VisionTriggerHandler : MonoBehaviour
{
    #region Configuration

    private Quaternion initialRotation;
    #endregion
    #region Unity Methods

    private void Start()
    {
        initialRotation = transform.rotation;
    }

    private void LateUpdate()
    {
        // Runs after Update movement, undoing any rotation inherited during the frame.
        transform.rotation = initialRotation;
    }
    private void OnTriggerEnter(Collider other)
    {
        // Create the shadow recursively.
        
        MeshRenderer[] renderers = other.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer renderer in renderers)
        {
            // Each renderer's subtree is walked again, so nested renderers are set more than once
            // with the same value.
            SetShadowsOnlyRecursively(renderer.gameObject);
        }
        
        // Only hide the UI of creatures and characters.
        if (!(other.CompareTag("Creature") || other.CompareTag("Character")))
        {
            return;
        }

        // Only the first Canvas and the first SkinnedMeshRenderer found are changed here; other
        // skinned meshes change only when they sit under a MeshRenderer's object.
        other.GetComponentInChildren<Canvas>().enabled = false;
        other.GetComponentInChildren<SkinnedMeshRenderer>().shadowCastingMode = ShadowCastingMode.ShadowsOnly;
    }
    private void OnTriggerExit(Collider other)
    {
        // Restore the shadows recursively.

        MeshRenderer[] renderers = other.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer renderer in renderers)
        {
            SetShadowsOnRecursively(renderer.gameObject);
        }

        // Only show the UI of creatures and characters.
        if (!(other.CompareTag("Creature") || other.CompareTag("Character")))
        {
            return;
        }

        other.GetComponentInChildren<Canvas>().enabled = true;
        other.GetComponentInChildren<SkinnedMeshRenderer>().shadowCastingMode = ShadowCastingMode.On;


    }
               
    #endregion

    #region Auxiliar Methods
    /// <summary>
    /// ShadowsOnly keeps the mesh casting shadows while its surface is not drawn.
    /// </summary>
    private void SetShadowsOnlyRecursively(GameObject obj)
    {
        MeshRenderer meshRenderer = obj.GetComponent<MeshRenderer>();
        SkinnedMeshRenderer skinnedMeshRenderer = obj.GetComponent<SkinnedMeshRenderer>();

        if (meshRenderer != null)
        {
            meshRenderer.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
        }
        if (skinnedMeshRenderer != null)
        {
            skinnedMeshRenderer.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
        }

        foreach (Transform child in obj.transform)
        {
            SetShadowsOnlyRecursively(child.gameObject);
        }
    }
    private void SetShadowsOnRecursively(GameObject obj)
    {
        MeshRenderer meshRenderer = obj.GetComponent<MeshRenderer>();
        SkinnedMeshRenderer skinnedMeshRenderer = obj.GetComponent<SkinnedMeshRenderer>();
        // Looked up among direct children only, since Transform.Find with a plain name does not
        // search deeper; the recursion reaches grandchildren in later calls.
        GameObject creatureUI = obj.transform.Find("CreatureUI")?.gameObject;

        if (meshRenderer != null)
        {
            meshRenderer.shadowCastingMode = ShadowCastingMode.On;
        }
        if (skinnedMeshRenderer != null)
        {
            skinnedMeshRenderer.shadowCastingMode = ShadowCastingMode.On;
        }

        foreach (Transform child in obj.transform)
        {
            SetShadowsOnRecursively(child.gameObject);
        }

        if (creatureUI != null)
        {
            creatureUI.SetActive(true);
        }
    }
    #endregion

}
