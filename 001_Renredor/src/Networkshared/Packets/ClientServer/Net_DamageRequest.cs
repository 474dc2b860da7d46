using System;
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ClientServer;

public struct Net_DamageRequest : INetPacket
{
    public PacketType Type => PacketType.DamageRequest;
    /// <summary>
    /// The cause of the damage, e.g. "Agua".
    /// </summary>
    public string Id { get; set; }
    public int DamageAmount { get; set; }
    public DamageType DamageType { get; set; }
    public EntityType EntityType { get; set; }
    public string CharacterId { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        Id = reader.GetString();
        DamageAmount = reader.GetInt();
        // Both enums travel by member name; Enum.Parse throws on a name this build lacks.
        DamageType = (DamageType)Enum.Parse(typeof(DamageType), reader.GetString());
        EntityType = (EntityType)Enum.Parse(typeof(EntityType), reader.GetString());
        CharacterId = reader.GetString();
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        writer.Put(Id);
        writer.Put(DamageAmount);
        writer.Put(DamageType.ToString());
        writer.Put(EntityType.ToString());
        writer.Put(CharacterId);
    }
}
