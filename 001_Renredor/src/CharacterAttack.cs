using System;
using UnityEngine;

/// <summary>
/// The player's attack. The creature the local player targets becomes CreatureTarget (its marker
/// shows); with a weapon equipped and that target alive within the weapon's Range, the weapon's
/// projectile is fired at it, at a rate the attack speed multiplier scales.
/// </summary>
public class CharacterAttack : MonoBehaviour
{
    [SerializeField] private float secondsBetweenAttacks = 1f;
    [SerializeField] private Vector3 projectileOffset = new Vector3(0f, 1.2f, 0f);

    public CreatureInteraction CreatureTarget { get; private set; }

    /// <summary>Invoked by the projectile that hits: damage points and the creature's health.</summary>
    public Action<float, CreatureHealth> EventCreatureDamaged;

    public WeaponItem Weapon { get; private set; }
    public BootsItem Boots { get; private set; }

    private PlayerId _playerId;
    private float _attackSpeedMultiplier = 1f;
    private float _nextAttackTime;

    private void Awake()
    {
        _playerId = GetComponent<PlayerId>();
    }

    private void OnEnable()
    {
        TargetManager.EventCreatureTargeted += OnCreatureTargeted;
    }

    private void OnDisable()
    {
        TargetManager.EventCreatureTargeted -= OnCreatureTargeted;
    }

    private bool IsLocalPlayer() =>
        _playerId != null && NetworkClient.Instance != null && _playerId.GetPlayerId() == NetworkClient.Instance.LocalPlayerId;

    private void OnCreatureTargeted(CreatureInteraction creature)
    {
        if (!IsLocalPlayer()) return;
        if (CreatureTarget != null && CreatureTarget != creature) CreatureTarget.ShowTargetedCreature(false);
        CreatureTarget = creature;
        CreatureTarget.ShowTargetedCreature(true);
    }

    private void Update()
    {
        if (Weapon == null || CreatureTarget == null || Time.time < _nextAttackTime) return;
        CreatureHealth health = CreatureTarget.GetComponent<CreatureHealth>();
        if (health == null || health.Death)
        {
            CreatureTarget = null;
            return;
        }
        if (Vector3.Distance(transform.position, CreatureTarget.transform.position) > Weapon.Range) return;
        _nextAttackTime = Time.time + secondsBetweenAttacks / _attackSpeedMultiplier;
        if (Weapon.ProjectilePrefab == null)
        {
            Debug.LogWarning($"{Weapon.Name} has no projectile to fire.");
            return;
        }
        Projectile projectile = Instantiate(Weapon.ProjectilePrefab, transform.position + projectileOffset, transform.rotation);
        projectile.InitProjectile(this);
    }

    public void EquipWeapon(WeaponItem weapon)
    {
        Weapon = weapon;
    }

    public void UnequipWeapon()
    {
        Weapon = null;
    }

    public void EquipBoots(BootsItem boots)
    {
        Boots = boots;
    }

    public void UnequipBoots()
    {
        Boots = null;
    }

    /// <summary>1 is the normal rate; 0.5 attacks half as often.</summary>
    public void SetAttackSpeedMultiplier(float multiplier)
    {
        _attackSpeedMultiplier = multiplier;
    }
}
