/*
 * Sends an entity's id, its entity type as enum name text, and its rotation as three floats.
 */
using System;
using Renredor.Client.Data;
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ServerClient;

public struct Net_OnRotation : INetPacket
{
    public PacketType Type => PacketType.OnRotation;
    public string PlayerId { readonly get; set; }
    public EntityType EntityType;
    public Rotation Rotation { readonly get; set; }

    public void Deserialize(NetDataReader reader)
    {
        PlayerId = reader.GetString();
        EntityType = (EntityType)Enum.Parse(typeof(EntityType), reader.GetString());
        // Object initializer assignments run in textual order, so X, Y and Z take the first,
        // second and third float as Serialize wrote them. Reordering these lines would swap axes.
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
        writer.Put(PlayerId);
        writer.Put(EntityType.ToString());
        writer.Put(Rotation.X);
        writer.Put(Rotation.Y);
        writer.Put(Rotation.Z);
    }
}
