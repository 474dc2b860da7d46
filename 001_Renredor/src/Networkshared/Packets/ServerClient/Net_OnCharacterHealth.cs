/*
 * Sends a player id with current and max health as two ints after the type byte.
 */
using Renredor.Client.Data;
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ServerClient;

public struct Net_OnCharacterHealth : INetPacket
{
    public PacketType Type => PacketType.OnHealth;
    public string PlayerId { get; set; }
    public Health Health { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        PlayerId = reader.GetString();
        // Arguments evaluate left to right, so the first int read becomes current health and the
        // second max health, matching Serialize.
        Health = new Health(reader.GetInt(), reader.GetInt());
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        writer.Put(PlayerId);
        writer.Put(Health.CurrentHealth);
        writer.Put(Health.MaxHealth);
    }
}
