/*
 * Sends an equipment status: id, character id, quantity, and an item array prefixed by a ushort
 * count. Each item is preceded by its runtime class name. Deserialize maps that name back to a
 * concrete class, then lets the new object read its own fields.
 */
using System;
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ServerClient;

public struct Net_OnEquipmentStatus : INetPacket
{
    public NetworkShared.PacketType Type => NetworkShared.PacketType.OnEquipmentStatus;

    public string Id { get; set; }
    public string CharacterId { get; set; }
    public int Quantity { get; set; }
    public Item[] Items { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        Id = reader.GetString();
        CharacterId = reader.GetString();
        Quantity = reader.GetInt();

        var itemCount = reader.GetUShort();
        Items = new Item[itemCount];

        for (var i = 0; i < itemCount; i++)
        {
            var type = reader.GetString();

            Item item;
            // Only the seven listed names are recognised. Any other name, including an unlisted
            // subclass, falls back to a plain Item, which reads only the base Item layout and logs
            // the name to the console.
            switch (type)
            {
                case "ItemPotion":
                    item = new ItemPotion();
                    break;
                case "HealthPotionItem":
                    item = new HealthPotionItem();
                    break;
                case "ManaPotionItem":
                    item = new ManaPotionItem();
                    break;
                case "BootsItem":
                    item = new BootsItem();
                    break;
                case "WeaponItem":
                    item = new WeaponItem();
                    break;
                case "ContainerItem":
                    item = new ContainerItem();
                    break;
                case "EquipmentItem":
                    item = new EquipmentItem();
                    break;
                default:
                    item = new Item();
                    Console.WriteLine($"Tipo desconocido: {type}");
                    break;
            }

            item.Deserialize(reader);
            Items[i] = item;
        }
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        writer.Put(Id);
        writer.Put(CharacterId);
        writer.Put(Quantity);
        // The count is cast to ushort, so more than 65535 items would wrap.
        writer.Put((ushort)Items.Length);

        for (var i = 0; i < Items.Length; i++)
        {
            // GetType().Name gives the short class name without namespace, which is what the case
            // labels above compare against.
            writer.Put(Items[i].GetType().Name);
            Items[i].Serialize(writer);
        }
    }
}
