using LiteNetLib.Utils;

namespace NetworkShared.Packets.ServerClient;

/// <summary>
/// Carries nothing but its type byte; its arrival is the whole message.
/// </summary>
public struct Net_OnServerStatus : INetPacket
{
    public PacketType Type => PacketType.OnServerStatus;

    public void Deserialize(NetDataReader reader)
    {
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
    }
}
