/*
 * Asks the server to play an animation on an entity. The type byte comes first, then the id, the
 * entity type and the animation name as strings. Deserialize starts after the type byte, as
 * NetworkClient.Receive reads that byte before deserializing.
 */
using System;
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ClientServer;

public struct Net_AnimationRequest : INetPacket
{
    public PacketType Type => PacketType.AnimationRequest;
    public string Id { get; set; }
    public EntityType EntityType { get; set; }
    /// <summary>
    /// An AnimationType member name, as the callers send animationType.ToString().
    /// </summary>
    public string AnimationType { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        Id = reader.GetString();
        // The entity type travels by member name, so Enum.Parse throws when the name is missing
        // from this build's EntityType.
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
