/*
 * Reports damage with the player id, the damage amount, the entity type as enum name text, then
 * current and max health. Deserialize reads the same order without the leading type byte.
 */
using System;
using Renredor.Client.Data;
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ServerClient;

public struct Net_OnDamage: INetPacket
{
    public PacketType Type => PacketType.OnDamage;
    public string PlayerId { get; set; }
    public int DamageAmount { get; set; }
    public EntityType EntityType { get; set; }
    public Health Health { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        PlayerId = reader.GetString();
        DamageAmount = reader.GetInt();
        // Enum.Parse throws on a name the EntityType enum does not define, so both sides need the
        // same enum members.
        EntityType = (EntityType)Enum.Parse(typeof(EntityType), reader.GetString());
        Health = new Health(reader.GetInt(), reader.GetInt());
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        writer.Put(PlayerId);
        writer.Put(DamageAmount);
        writer.Put(EntityType.ToString());
        writer.Put(Health.CurrentHealth);
        writer.Put(Health.MaxHealth);
    }
}
