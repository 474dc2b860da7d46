/*
 * Packs an entity id, its entity type and an animation name behind a leading type byte.
 * Deserialize does not read that byte, so the reader must already be past it. The entity type
 * travels as its enum name, and Enum.Parse throws on a name the enum lacks.
 */
using System;
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ServerClient;

public struct Net_OnAnimation : INetPacket
{
    public PacketType Type => PacketType.OnAnimation;
    public string Id { readonly get; set; }
    public EntityType EntityType;
    public string AnimationType { readonly get; set; }

    public void Deserialize(NetDataReader reader)
    {
        Id = reader.GetString();
        EntityType = (EntityType)Enum.Parse(typeof(EntityType), reader.GetString());
        AnimationType = reader.GetString();
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        writer.Put(Id);
        writer.Put(EntityType.ToString());
        writer.Put(AnimationType);
    }
}
