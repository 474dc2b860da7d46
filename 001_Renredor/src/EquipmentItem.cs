/*
 * Equippable item. Equip and Unequip pass the item, or its slot number, to the EquipmentManager
 * singleton, while Use only tells the player to equip it instead. Serialize and Deserialize extend
 * the base item's network format with the armour and damage modifiers and the slot.
 */
using UnityEngine;

// Weapons, armaduras, sombreros, accesories.
[CreateAssetMenu(fileName = "New Equipment", menuName = "Inventory/Equipment")]
public class EquipmentItem : Item
{
    [Header("Equipment Item Information")]
    public EquipmentSlot EquipmentSlot;
    /// <summary>The slot taken when the server's item says none: armour, the plain equipment.</summary>
    public const EquipmentSlot DefaultEquipmentSlot = EquipmentSlot.Chest;
    public int ArmorModifier;
    public int DamageModifier;


    public override bool Use()
    {
        Debug.Log($"Why Equipment USE");

        base.Use();

        Singleton<DebugManager>.Instance.ShowMessage("To wear it, use Equip.");
        // Returns false, whereas Equip and Unequip return true.
        return false;
    }
    public override bool Equip()
    {
        Debug.Log($"Why Equipment EQUIP");

        base.Equip();

        int slotIndex = (int)this?.EquipmentSlot;
        Debug.Log($"slotIndex: {slotIndex}");

        Singleton<DebugManager>.Instance.ShowMessage($"Equipped {Name}.");
        Singleton<EquipmentManager>.Instance.Equip(this);
        

        return true;
    }

    public override bool Unequip()
    {
        Debug.Log($"Why Unequip.");
        base.Unequip();
        // The manager clears by slot number, which is the enum value cast to int, not by item.
        Singleton<EquipmentManager>.Instance.Unequip((int)this?.EquipmentSlot);
        return true;
    }

    #region Serializable Type    

    /// <summary>
    /// An empty instance can be filled afterwards through Deserialize.
    /// </summary>
    public EquipmentItem() { }
    public EquipmentItem(string id, string itemCode, string name, string icon, string description, bool consumable, bool acumulable, int maxAcumulable, int quantity, int armorModifier, int damageModifier, EquipmentSlot equipmentSlot) 
        :base(id, itemCode, name, icon, description, consumable, acumulable, maxAcumulable, quantity)
    {
        ArmorModifier = armorModifier;
        DamageModifier = damageModifier;
        EquipmentSlot = equipmentSlot;
    }


    public override void Serialize(LiteNetLib.Utils.NetDataWriter writer)
    {
        base.Serialize(writer);

        writer.Put(ArmorModifier);
        writer.Put(DamageModifier);
        // The slot is sent as its enum name, such as Chest. It must follow the two ints in the
        // same order that Deserialize reads them.
        writer.Put(EquipmentSlot.ToString());

        
    }

    public override void Deserialize(LiteNetLib.Utils.NetDataReader reader)
    {
        base.Deserialize(reader);

        ArmorModifier = reader.GetInt();
        DamageModifier = reader.GetInt();
        // Enum.Parse throws ArgumentException if the received name matches no EquipmentSlot
        // member.
        EquipmentSlot = (EquipmentSlot)System.Enum.Parse(typeof(EquipmentSlot), reader.GetString());

    }

    #endregion
}
