/*
 * Reacts to a creature's death on the client. While the component is enabled, it listens to
 * CreatureHealth's death event. The handler hides the selection effect through CreatureInteraction
 * and turns off the first Canvas found among the creature's children.
 */
using Networkshared.Packets.ServerClient;
using UnityEngine;

public class CreatureController : MonoBehaviour

{
    private CreatureHealth _creatureHealth;
    private CreatureInteraction _creatureInteraction;
    private Canvas creatureCanvas;

    private void Awake()
    {
        _creatureHealth = GetComponent<CreatureHealth>();
        _creatureInteraction = GetComponent<CreatureInteraction>();
        creatureCanvas = GetComponentInChildren<Canvas>();
    }

    private void CreatureDeathResponse(DamageSource source)
    {
        Debug.LogWarning("CreatureController: " + source + ".");
        _creatureInteraction.DisableSelectedCreatureSprite();
        creatureCanvas.enabled = false;
    }

    private void OnEnable()
    {
        _creatureHealth.EventCreatureDeath += CreatureDeathResponse;
    }

    private void OnDisable()
    {
        _creatureHealth.EventCreatureDeath -= CreatureDeathResponse;
    }
}
