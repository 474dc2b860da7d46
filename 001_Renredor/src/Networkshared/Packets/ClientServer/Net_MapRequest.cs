using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ClientServer;

/// <summary>
/// Carries nothing but its type byte.
/// </summary>
public struct Net_MapRequest : INetPacket
{
    public PacketType Type => PacketType.MapRequest;

    public void Deserialize(NetDataReader reader)
    {
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
    }
}
