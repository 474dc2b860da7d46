using System;
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ClientServer;

/// <summary>
/// One request for every item action (pick up, use, equip, move, drop...), told apart by
/// ActionType. A slot index of -1 leaves the choice to the server.
/// </summary>
public struct Net_ItemPickUpRequest : INetPacket
{
    public PacketType Type => PacketType.ItemPickUpRequest;
    public string itemId { get; set; }
    public string itemCode { get; set; }
    public int quantity { get; set; }
    public string containerItemId { get; set; }
    public ActionType ActionType { get; set; }
    public int CurrentItemSlotIndex { get; set; }
    public int NewItemSlotIndex { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        itemId = reader.GetString();
        itemCode = reader.GetString();
        quantity = reader.GetInt();
        containerItemId = reader.GetString();
        ActionType = (ActionType)Enum.Parse(typeof(ActionType), reader.GetString());
        CurrentItemSlotIndex = reader.GetInt();
        NewItemSlotIndex = reader.GetInt();
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        writer.Put(itemId);
        writer.Put(itemCode);
        writer.Put(quantity);
        // A null container id goes out as an empty string.
        writer.Put(containerItemId);
        writer.Put(ActionType.ToString());
        writer.Put(CurrentItemSlotIndex);
        writer.Put(NewItemSlotIndex);
    }
}
