/*
 * On each left mouse click, casts a ray from the camera. If the ray hits a collider on the
 * Creature layer whose object or ancestors carry a CreatureInteraction with CreatureHealth, that
 * creature becomes the current target. EventCreatureTargeted is raised only when the creature's
 * health is above zero. Clicks made over UI are skipped.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class TargetManager : MonoBehaviour
{
    [SerializeField] private Camera mainCamera;
    [SerializeField] private LayerMask targetLayer;

    private GameObject currentTarget;
    private CharacterHealth _characterHealth;

    /// <summary>
    /// These events are static, so listeners subscribe without needing a reference to this
    /// component.
    /// </summary>
    public static Action<CreatureInteraction> EventCreatureTargeted;
    public static Action EventCreatureNotTargeted;
    public CreatureInteraction CreatureTargeted { get; set; }

    private void Update()
    {
        TargetCreature();
    }

    private void TargetCreature()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);

            // A click is dropped only when the pointer is over UI and the ray also hits some
            // collider within 1000 units. Over UI with nothing in range, the creature raycast
            // still runs.
            if (EventSystem.current.IsPointerOverGameObject() && Physics.Raycast(ray, out RaycastHit hitUI, 1000f))
            {
                Debug.LogWarning("Target Idk");
                return;
            }

            if (Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, LayerMask.GetMask("Creature")))
            {

                Debug.LogWarning("Creature");
                // GetComponentInParent searches the hit object and then its ancestors, so the
                // collider can sit on a child of the creature.
                CreatureTargeted = hit.collider.GetComponentInParent<CreatureInteraction>();
                currentTarget = hit.collider.gameObject;
                Debug.LogWarning("CreatureTargeted: " + CreatureTargeted?.name + ". currentTarget: " + currentTarget.name + ".");

                CreatureHealth targetHealth = CreatureTargeted?.GetComponent<CreatureHealth>();
                Debug.LogWarning($"creatureHealth: {targetHealth?.CurrentHealth}. Death: {targetHealth?.Death}. CanBeHealed: {targetHealth?.CanBeHealed}");
                // A collider with no creature (or no health) above it is not a target.
                if (targetHealth == null) return;

                // This branch reads _characterHealth's position, so SetPlayerReference must have
                // been called first.
                if (targetHealth.CurrentHealth <= 0f || targetHealth.Death)
                {
                    Debug.LogWarning($"_characterHealth.transform.position: {_characterHealth?.transform?.position} == currentTarget.transform.position: {currentTarget?.transform?.position}");
                    float distance = Vector3.Distance(_characterHealth.transform.position, currentTarget.transform.position);
                }

                // A dead creature is still stored in CreatureTargeted but raises no event.
                if (targetHealth.CurrentHealth > 0)
                {
                    EventCreatureTargeted?.Invoke(CreatureTargeted);
                }
            }
            else
            {
                Debug.LogWarning("No se ha seleccionado nada");
            }
        }
    }

    public void SetPlayerReference(CharacterHealth characterHealth)
    {
        _characterHealth = characterHealth;
    }
}
