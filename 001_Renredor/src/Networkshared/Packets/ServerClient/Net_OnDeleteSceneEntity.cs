/*
 * Identifies a scene entity by id and by entity type, with the type sent as enum name text after
 * the type byte.
 */
using System;
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ServerClient;

public struct Net_OnDeleteSceneEntity: INetPacket
{
    public PacketType Type => PacketType.OnDeleteSceneEntity;
    public string EntityId { get; set; }
    public EntityType EntityType { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        EntityId = reader.GetString();
        // Because the type travels by name, renaming an EntityType member changes the wire format.
        EntityType = (EntityType)Enum.Parse(typeof(EntityType), reader.GetString());
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        writer.Put(EntityId);
        writer.Put(EntityType.ToString());
    }
}
