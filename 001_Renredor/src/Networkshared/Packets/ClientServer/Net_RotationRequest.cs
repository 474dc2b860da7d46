/*
 * Asks for an entity's rotation, written as the type byte, the id, the entity type by name, then
 * the three floats X, Y, Z.
 */
using System;
using Renredor.Client.Data;
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ClientServer;

public struct Net_RotationRequest : INetPacket
{
    public PacketType Type => PacketType.RotationRequest;
    public string Id { get; set; }
    public EntityType EntityType { get; set; }
    public Rotation Rotation { get; set; }

    /// <summary>
    /// Reads no type byte: the caller must already have taken the one Serialize writes first.
    /// </summary>
    public void Deserialize(NetDataReader reader)
    {
        Id = reader.GetString();
        // The enum travels as its name, so both ends must share the same names; Enum.Parse throws
        // on a name it doesn't know.
        EntityType = (EntityType)Enum.Parse(typeof(EntityType), reader.GetString());
        Rotation = new Rotation
        {
            X = reader.GetFloat(),
            Y = reader.GetFloat(),
            Z = reader.GetFloat()
        };
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        writer.Put(Id);
        writer.Put(EntityType.ToString());
        writer.Put(Rotation.X);
        writer.Put(Rotation.Y);
        writer.Put(Rotation.Z);
    }
}
