/*
 * Weapon-slot equipment carrying damage, weapon type, projectile, mana cost and range. Equip runs
 * the base logic, shows a message and passes itself to EquipmentManager.EquipWeapon, and Unequip
 * asks EquipmentManager to unequip its slot index. Serialization appends its fields after the base
 * item in a fixed order.
 */
using System;
using UnityEngine;
using LiteNetLib.Utils;

[CreateAssetMenu(fileName = "New ItemWeapon", menuName = "Items/Weapon")]
public class WeaponItem : EquipmentItem
{
    public new const EquipmentSlot DefaultEquipmentSlot = EquipmentSlot.Weapon;

    [Header("Weapon Item Information")]
    public int Damage;
    public WeaponType WeaponType;

    public Projectile ProjectilePrefab;
    public int ManaRequired;
    public float Range;

    public override bool Equip()
    {
        Debug.Log("WeaponItem Equip");
        base.Equip();
        DebugManager.Instance.ShowMessage($"Equipped {Name}.");
        EquipmentManager.Instance.EquipWeapon(this);
        
        return true;
    }
    public override bool Unequip()
    {
        Debug.Log("WeaponItem Unequip");

        EquipmentManager.Instance.Unequip((int)this?.EquipmentSlot);
        return true;
    }

    public override void Serialize(NetDataWriter writer)
    {
        base.Serialize(writer);
        writer.Put(Damage);
        // Sent as the enum name; Enum.Parse on the reading side throws for a name its WeaponType
        // does not define.
        writer.Put(WeaponType.ToString());
        // The projectile travels as its name, the Resources path Deserialize loads (empty when none).
        writer.Put(ProjectilePrefab != null ? ProjectilePrefab.name : "");
        writer.Put(ManaRequired);
        writer.Put(Range);
    }
    public override void Deserialize(NetDataReader reader)
    {
        base.Deserialize(reader);
        Damage = reader.GetInt();
        WeaponType = (WeaponType)Enum.Parse(typeof(WeaponType), reader.GetString());
        // Found only when the projectile's Resources path equals its name.
        ProjectilePrefab = Resources.Load<Projectile>(reader.GetString());
        ManaRequired = reader.GetInt();
        Range = reader.GetFloat();
    }
}
