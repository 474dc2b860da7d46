/*
 * Sends an entity's id, its entity type as enum name text, and its position as three floats, read
 * back in the same order.
 */
using System;
using LiteNetLib.Utils;
using NetworkShared;
using NetworkShared.Packets.ServerClient;

namespace Networkshared.Packets.ServerClient;

public struct Net_OnMovement: INetPacket
{
    public PacketType Type => PacketType.OnMovement;
    public string PlayerId{ readonly get; set; }
    public EntityType EntityType;
    public Position Position{ readonly get; set; }

    public void Deserialize(NetDataReader reader)
    {
        PlayerId = reader.GetString();
        EntityType = (EntityType)Enum.Parse(typeof(EntityType), reader.GetString());
        // C# evaluates constructor arguments left to right, so the three reads fill X, Y and Z in
        // the order Serialize wrote them, provided Position's constructor takes them as X, Y, Z.
        Position = new Position(reader.GetFloat(), reader.GetFloat(), reader.GetFloat());
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        writer.Put(PlayerId);
        writer.Put(EntityType.ToString());
        writer.Put(Position.X);
        writer.Put(Position.Y);
        writer.Put(Position.Z);
    }
}
