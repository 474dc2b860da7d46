/*
 * Sends an entity's position to the server: the id and entity type as strings, then X, Y and Z as
 * floats. The entity type travels by member name and is parsed back with Enum.Parse, so both sides
 * need matching EntityType names.
 */
using System;
using LiteNetLib.Utils;
using NetworkShared;
using NetworkShared.Packets.ServerClient;

namespace Networkshared.Packets.ClientServer;

public struct Net_MovementRequest : INetPacket
{
    public PacketType Type => PacketType.MovementRequest;
    public string Id { get; set; }
    public EntityType EntityType { get; set; }
    public Position Position { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        Id = reader.GetString();
        EntityType = (EntityType)Enum.Parse(typeof(EntityType), reader.GetString());
        Position = new Position(reader.GetFloat(), reader.GetFloat(), reader.GetFloat());
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        writer.Put(Id);
        writer.Put(EntityType.ToString());
        writer.Put(Position.X);
        writer.Put(Position.Y);
        writer.Put(Position.Z);
    }
}
