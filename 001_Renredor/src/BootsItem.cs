/*
 * Feet-slot equipment with a speed bonus: Equip runs the base logic, shows a message and passes
 * itself to EquipmentManager, Unequip asks EquipmentManager to unequip its slot index, and
 * serialization appends Speed after the base item fields.
 */
using UnityEngine;
using LiteNetLib.Utils;

[CreateAssetMenu(fileName = "New BootItem", menuName = "Items/Set/BootItem")]
public class BootsItem : EquipmentItem
{
    public new const EquipmentSlot DefaultEquipmentSlot = EquipmentSlot.Feet;

    [Header("Information Boots Item")]
    public int Speed;

    public override bool Equip()
    {
        Debug.Log($"Why BootItem EQUIP. Name: {Name}.");
        base.Equip();
        DebugManager.Instance.ShowMessage($"Equipped {Name}: +{Speed} speed.");
        EquipmentManager.Instance.EquipBoots(this);
        return true;
    }

    public override bool Unequip()
    {
        Debug.Log("Why Unequip");

        EquipmentManager.Instance.Unequip((int)this?.EquipmentSlot);
        return true;
    }

    public override void Serialize(NetDataWriter writer)
    {
        base.Serialize(writer);
        // Written last so Deserialize reads it back at the same position, after the base fields.
        writer.Put(Speed);
    }
    public override void Deserialize(NetDataReader reader)
    {
        base.Deserialize(reader);
        Speed = reader.GetInt();
    }
}
