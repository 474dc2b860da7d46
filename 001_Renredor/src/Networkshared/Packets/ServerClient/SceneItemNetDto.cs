/*
 * Writes and reads one scene item: id, item id, quantity, the three position floats, the item's
 * runtime type name, then the item's own fields. Deserialize must read in exactly the order
 * Serialize writes, since nothing on the wire marks where a field starts.
 */
using System;
using LiteNetLib.Utils;
using NetworkShared.Packets.ServerClient;

namespace Networkshared.Packets.ServerClient;

/// <summary>
/// One item lying in the scene. The item travels as its type name followed by its own fields, as
/// in Net_OnItemPickUp.
/// </summary>
public struct SceneItemNetDto : INetSerializable
{
    public string Id { get; set; }
    public string ItemId { get; set; }
    public int Quantity { get; set; }
    public Position Position { get; set; }
    /// <summary>
    /// Must be set before Serialize, which calls GetType and Serialize on it.
    /// </summary>
    public Item Item { get; set; }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put(Id);
        writer.Put(ItemId);
        writer.Put(Quantity);
        writer.Put(Position.X);
        writer.Put(Position.Y);
        writer.Put(Position.Z);
        // GetType().Name gives the runtime subclass, so a HealthPotionItem held as Item writes
        // "HealthPotionItem", the name the switch below matches.
        writer.Put(Item.GetType().Name);
        Item.Serialize(writer);
    }

    public void Deserialize(NetDataReader reader)
    {
        Id = reader.GetString();
        ItemId = reader.GetString();
        Quantity = reader.GetInt();
        Position = new Position(reader.GetFloat(), reader.GetFloat(), reader.GetFloat());

        var type = reader.GetString();
        // Each known name creates that subclass, so its own Deserialize reads whatever fields it
        // adds; the strings must match the class names exactly.
        switch (type)
        {
            case "ItemPotion":
                Item = new ItemPotion();
                break;
            case "HealthPotionItem":
                Item = new HealthPotionItem();
                break;
            case "ManaPotionItem":
                Item = new ManaPotionItem();
                break;
            case "BootsItem":
                Item = new BootsItem();
                break;
            case "WeaponItem":
                Item = new WeaponItem();
                break;
            case "ContainerItem":
                Item = new ContainerItem();
                break;
            case "EquipmentItem":
                Item = new EquipmentItem();
                break;
            // An unknown name yields a plain Item, which reads only Item's own fields, and the
            // name is logged.
            default:
                Item = new Item();
                Console.WriteLine($"Tipo desconocido: {type}");
                break;
        }
        Item.Deserialize(reader);
    }
}
