/*
 * A backpack-slot item that holds an array of items and opens as a container: Use and Equip both
 * ask ContainerManager to build one for this item, and Equip also runs the base equip logic.
 * Serialize writes the slot count, the array length and every entry tagged with its runtime type
 * name. Deserialize reads the same sequence back, picks the subclass from each tag and leaves
 * placeholder entries as null slots. A ContainerItem inside the array serializes and deserializes
 * its own contents in turn.
 */
using System;
using System.Linq;
using LiteNetLib.Utils;
using UnityEngine;

[CreateAssetMenu(fileName = "New ContainerItem", menuName = "Items/Set/ContainerItem")]
public class ContainerItem : EquipmentItem
{
    public new const EquipmentSlot DefaultEquipmentSlot = EquipmentSlot.Backpack;

    [Header("Information Container Item")]
    public int SlotQuantity;
    /// <summary>
    /// May hold null entries; Serialize writes them as placeholders and Deserialize restores them
    /// as null at the same index.
    /// </summary>
    public Item[] Items;
    public override bool IsUsable => true; // Los contenedores pueden abrirse
    public override bool Use()
    {
        Debug.Log("Why ContainerItem USE");
        Debug.Log($"Opening Container with {SlotQuantity}... containerId {ID}, name {Name}, Item [0] Name{Items.FirstOrDefault()?.Name}, Quantity: {Items.FirstOrDefault()?.Quantity}.");
        Debug.Log($"Clic en ítem ID {ID}, creando contenedor con {SlotQuantity} slots or {Items.Length}.");
        ContainerManager.Instance.CreateContainerForItem(this, true);
        return false;
    }

    public override bool Equip()
    {
        Debug.Log("Why ContainerItem Equip");
        base.Equip();
        Debug.Log($"Opening Container with {SlotQuantity}... containerId {ID}, name {Name}.");
        Debug.Log($"Opening Container with {SlotQuantity}... containerId {ID}, name {Name}, ItemsLenght {Items.Length}.");
        Debug.Log($"Opening Container with {SlotQuantity}... containerId {ID}, name {Name}, Item [0] Name{Items.FirstOrDefault()?.Name}, Quantity: {Items.FirstOrDefault()?.Quantity}.");
        Debug.Log($"Clic en ítem ID {ID}, creando contenedor con {SlotQuantity} slots or {Items.Length}.");
        ContainerManager.Instance.CreateContainerForItem(this, true);

        return true;
    }

    public override bool Unequip()
    {
        Debug.Log("Why Unequip");

        base.Unequip();

        return true;
    }

    public override void Serialize(NetDataWriter writer)
    {
        base.Serialize(writer);
        // Backpack network data serialization.
        writer.Put(SlotQuantity);
        // The length goes out as a ushort. Each entry is then written as its type name followed
        // by its own fields, so the reader can build the right subclass. An empty slot goes as an
        // Item with an empty ID, which the reader leaves empty.
        writer.Put((ushort)Items.Length);
        
        for (var i = 0; i< Items.Length; i++)
        {
            Item item = Items[i] ?? new Item { ID = "" };
                
            // The tag is the bare class name and must match a case in Deserialize; a type that is
            // not listed there is read back as a plain Item.
            writer.Put(item.GetType().Name);
            item.Serialize(writer);
        }
    }

    public override void Deserialize(NetDataReader reader)
    {
        base.Deserialize(reader);
        
        SlotQuantity = reader.GetInt();
        ushort arrLenght = reader.GetUShort(); 

        // Sized from the sent length, not from SlotQuantity, so empty slots keep their positions.
        Items = new Item[arrLenght];
        for (int i  = 0; i < arrLenght; i++)
        {
            string typename = reader.GetString();

            Item item;
            switch (typename)
            {
                case nameof(ItemPotion): item = new ItemPotion(); break;
                case nameof(HealthPotionItem): item = new HealthPotionItem(); break;
                case nameof(ManaPotionItem): item = new ManaPotionItem(); break;
                case nameof(BootsItem): item = new BootsItem(); break;
                case nameof(WeaponItem): item = new WeaponItem(); break;
                case nameof(ContainerItem): item = new ContainerItem(); break;
                case nameof(EquipmentItem): item = new EquipmentItem(); break;
                default:
                    item = new Item();
                    Console.WriteLine("Tipo desconocido: " + typename);
                    break;
            }

            // Runs before the empty check so a placeholder's fields are still consumed and the
            // next tag is read from the right position.
            item.Deserialize(reader);

            if (item == null) continue;  
            // A placeholder has an empty ID, so its slot stays null.
            if (item?.ID == "") continue;  

            Items[i] = item;            
        }
    }
}
