/*
 * Describes an item action with these fields in order: scene item id, item id, quantity, a
 * three-float position, an action type sent as enum name text, the item itself, new slot index,
 * character id and current slot index. The item is written as its runtime class name followed by
 * its own fields. Deserialize rebuilds the matching class from that name. Every field after the
 * item depends on the item reading exactly what it wrote; any mismatch shifts all later fields.
 */
using System;
using LiteNetLib.Utils;
using NetworkShared;
using NetworkShared.Packets.ServerClient;
using Networkshared.Packets.ClientServer;

namespace Networkshared.Packets.ServerClient;

public struct Net_OnItemPickUp : INetPacket
{
    public PacketType Type => PacketType.OnItemPickUp;
    public string SceneItemId { get; set; }
    public string ItemId { get; set; }
    public int Quantity { get; set; }
    public Position Position { get; set; }
    public ActionType ActionType { get; set; }
    public Item Item { get; set; }
    public int NewItemSlotIndex { get; set; }
    public string CharacterId { get; set; }
    public int CurrentItemSlotIndex { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        SceneItemId = reader.GetString();
        ItemId = reader.GetString();
        Quantity = reader.GetInt();

        Position = new Position(reader.GetFloat(), reader.GetFloat(), reader.GetFloat());

        ActionType = (ActionType)Enum.Parse(typeof(ActionType), reader.GetString());

        var type = reader.GetString();
        // Names outside the seven listed cases produce a base Item and a console log. That Item
        // then reads only the base layout.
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
            default:
                Item = new Item();
                Console.WriteLine($"Tipo desconocido: {type}");
                break;
        }
        // This must run before the slot and character reads, because those fields follow the item
        // body on the wire.
        Item.Deserialize(reader);

        NewItemSlotIndex = reader.GetInt();
        CharacterId = reader.GetString();
        CurrentItemSlotIndex = reader.GetInt();
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        writer.Put(SceneItemId);
        writer.Put(ItemId);
        writer.Put(Quantity);
        writer.Put(Position.X);
        writer.Put(Position.Y);
        writer.Put(Position.Z);
        writer.Put(ActionType.ToString());
        writer.Put(Item.GetType().Name);
        Item.Serialize(writer);
        writer.Put(NewItemSlotIndex);
        writer.Put(CharacterId);
        writer.Put(CurrentItemSlotIndex);
    }
}
