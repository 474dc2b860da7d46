/*
 * Homing projectile. InitProjectile takes the target from a CharacterAttack and FixedUpdate steers
 * toward it on every physics step. A trigger hit on that same target deals fixed damage, raises
 * the attack's damage event and deactivates the projectile.
 */
using UnityEngine;

public class Projectile : MonoBehaviour
{
    public CharacterAttack CharacterAttack { get; private set; }
    
    #region Object References 
    [Header("Configuration")]
    [SerializeField] private float speed;
    private Rigidbody _rigidbody;
    #endregion

    private Vector3 direction;

    private CreatureInteraction creatureTarget;
    public LayerMask collisionMask;

    #region Unity Methods

    private void Awake()
    {
        _rigidbody = GetComponent<Rigidbody>();
    }
    void FixedUpdate()
    {
        // The projectile stays still until InitProjectile has set a target.
        if (creatureTarget == null)
        {
            return;
        }

        MoveProjectile();
    }
    private void MoveProjectile()
    {
        Vector3 creatureTargetPosition = creatureTarget.GetComponentInChildren<BoxCollider>().bounds.center;
        direction = creatureTargetPosition - transform.position;
        transform.rotation = Quaternion.LookRotation(direction);
        // Inside FixedUpdate, Time.deltaTime gives the fixed step, so speed 20 at 0.02 s moves 0.4
        // units per step.
        _rigidbody.MovePosition(_rigidbody.position + direction.normalized * speed * Time.deltaTime);
    }
    public void InitProjectile(CharacterAttack attack)
    {
        CharacterAttack = attack;
        creatureTarget = attack.CreatureTarget;
    }

    private void OnTriggerEnter(Collider other)
    {

        const float damagePoints = 10;

        // The collider is expected two levels below the creature root; for example,
        // Root/Model/Hitbox resolves to Root, and other layouts never match.
        Transform detectedTarget = other.gameObject?.transform.parent?.gameObject?.transform.parent;
        if (detectedTarget == null || creatureTarget == null) return;
        Debug.LogWarning($"OnTriggerEnter 111: {detectedTarget.gameObject} == {creatureTarget.gameObject}.");
        if (detectedTarget.gameObject == creatureTarget.gameObject)
        {
            CreatureHealth creatureHealth = creatureTarget.GetComponent<CreatureHealth>();

            creatureHealth.TakeDamage(Mathf.RoundToInt(damagePoints), DamageSource.Player);
            Debug.LogWarning("Inflict damage on the creature.");

            CharacterAttack.EventCreatureDamaged?.Invoke(damagePoints, creatureHealth);
            // Deactivated rather than destroyed, which also stops further trigger calls.
            gameObject.SetActive(false);
        }
    }

    #endregion
}
