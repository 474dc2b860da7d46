/*
 * Tells the client about a failed login: type byte, the Success flag, then Message, which
 * Deserialize reads back after the caller takes the type byte.
 */
using LiteNetLib.Utils;

namespace NetworkShared.Packets.ServerClient;

public struct Net_OnAuthFail : INetPacket
{
    public PacketType Type => PacketType.OnAuthFail;
    public bool Success { get; set; }
    public string Message { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        Success = reader.GetBool();
        Message = reader.GetString();
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        writer.Put(Success);
        writer.Put(Message);
    }
}
