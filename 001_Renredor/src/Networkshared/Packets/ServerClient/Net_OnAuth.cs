/*
 * Sends a player id after the OnAuth type byte. Deserialize reads only the id, so the caller must
 * have consumed that byte first.
 */
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ServerClient;

public struct Net_OnAuth : INetPacket
{
    public PacketType Type => PacketType.OnAuth;
    public string PlayerId { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        PlayerId = reader.GetString();
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        writer.Put(PlayerId);
    }
}
