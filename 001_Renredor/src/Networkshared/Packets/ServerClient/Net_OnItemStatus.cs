/*
 * Sends a list of item summaries prefixed by a ushort count. Each entry has an id, a name, a
 * description and a three-float position.
 */
using LiteNetLib.Utils;
using NetworkShared;
using NetworkShared.Packets.ServerClient;

namespace Networkshared.Packets.ServerClient;

public struct Net_OnItemStatus : INetPacket
{
    public PacketType Type => PacketType.OnItemStatus;

    public ItemNetDto[] ItemList { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        var length = reader.GetUShort();
        ItemList = new ItemNetDto[length];

        for (var i = 0; i < length; i++) ItemList[i] = reader.Get<ItemNetDto>();
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        // Casting to ushort wraps lengths over 65535, leaving the count out of step with the
        // entries written.
        writer.Put((ushort)ItemList.Length);

        for (var i = 0; i < ItemList.Length; i++) writer.Put(ItemList[i]);
    }
}

/// <summary>
/// Position goes out as separate X, Y and Z floats rather than as a nested serializable.
/// Deserialize rebuilds it from three reads in the same order.
/// </summary>
public struct ItemNetDto : INetSerializable
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public Position Position { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        Id = reader.GetString();
        Name = reader.GetString();
        Description = reader.GetString();
        Position = new Position(reader.GetFloat(), reader.GetFloat(), reader.GetFloat());
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put(Id);
        writer.Put(Name);
        writer.Put(Description);
        writer.Put(Position.X);
        writer.Put(Position.Y);
        writer.Put(Position.Z);
    }
}
