/*
 * Carries one server text: the type byte and the Message string, which Deserialize reads once the
 * caller has taken the type byte.
 */
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ServerClient;

public struct Net_OnServerMessage : INetPacket
{
    public PacketType Type => PacketType.OnServerMessage;
    public string Message { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        Message = reader.GetString();
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        writer.Put(Message);
    }
}
