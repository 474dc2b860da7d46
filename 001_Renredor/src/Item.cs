/*
 * A base item asset holding identity, display and stacking data, a network format for those
 * fields, and virtual actions that subclasses override. Serialize and Deserialize handle the nine
 * fields in one fixed order, sending the icon as its name and loading it back through Resources.
 * The base Use, Equip, Unequip and Drop only log and return true, while the two removal methods
 * hand this item to Inventory or EquipmentManager.
 */
using UnityEngine;
using LiteNetLib.Utils;

/// <summary>
/// Represents a base item with properties such as stacking, quantity, and usability.
/// </summary>
[CreateAssetMenu(fileName = "New Inventory Item", menuName = "Inventory/Item")]
public class Item : ScriptableObject
{
    [Header("Parameters")]
    public string ID;
    public string ItemCode;
    public string Name;
    public Sprite Icon;

    [TextArea]
    public string Description;
    public bool Consumable;
    public bool Acumulable;
    public int MaxAcumulable;
    public int Quantity;

    /// <summary>
    /// Used where a blank item is created before Deserialize fills it.
    /// </summary>
    public Item() { }

    public Item(string iD, string itemCode, string name, string icon, string description, bool consumable, bool acumulable, int maxAcumulable, int quantity)
    {
        ID = iD;
        ItemCode = itemCode;
        Name = name;
        // The icon argument is a Resources path; if nothing is found there, Icon stays null.
        Icon = Resources.Load<Sprite>(icon);
        Description = description;
        Consumable = consumable;
        Acumulable = acumulable;
        MaxAcumulable = maxAcumulable;
        Quantity = quantity;
    }

    /// <summary>
    /// The write order here must match Deserialize field for field. Subclasses append their own
    /// fields after calling the base. The icon travels as its name, the Resources path Deserialize
    /// loads (empty when there is none).
    /// </summary>
    public virtual void Serialize(NetDataWriter writer)
    {
        writer.Put(ID);
        writer.Put(ItemCode);
        writer.Put(Name);
        writer.Put(Icon != null ? Icon.name : "");
        writer.Put(Description);
        writer.Put(Consumable);
        writer.Put(Acumulable);
        writer.Put(MaxAcumulable);
        writer.Put(Quantity);
    }

    public virtual void Deserialize(NetDataReader reader)
    {
        ID = reader.GetString();
        ItemCode = reader.GetString();
        Name = reader.GetString();
        // Loads by the sent asset name, so the sprite is only found when its Resources path equals
        // that name.
        Icon = Resources.Load<Sprite>(reader.GetString());
        Description = reader.GetString();
        Consumable = reader.GetBool();
        Acumulable = reader.GetBool();
        MaxAcumulable = reader.GetInt();
        Quantity = reader.GetInt();
    }

    /// <summary>
    /// False by default; ContainerItem overrides it to true.
    /// </summary>
    public virtual bool IsUsable => false;

    public virtual bool Use()
    {
        Debug.Log("Using: " + Name + " Item.");
        return true;
    }

    public virtual bool Equip()
    {
        Debug.Log("Equiping " + Name + " Item.");

        return true;
    }

    public virtual bool Unequip()
    {
        Debug.Log("Unequiping " + Name + " Item.");

        return true;
    }

    public virtual bool Drop()
    {
        Debug.Log("Dropping " + Name + " Item.");

        return true;
    }

    public virtual void Inspect()
    {
        Debug.Log("Inspect " + Name);
    }

    public virtual bool RemoveFromInventory()
    {
        Debug.Log($"RemoveFromInventory  {Name}");

        // Needs an Inventory.Instance in the scene and hands it this instance to remove.
        Inventory.Instance.RemoveItem(this);
        return true;
    }

    public virtual void RemoveFromEquipment()
    {
        Debug.Log("RemoveFromEquipment " + Name);

        // Same as above, with EquipmentManager.Instance.
        EquipmentManager.Instance.RemoveItem(this);
    }
}
