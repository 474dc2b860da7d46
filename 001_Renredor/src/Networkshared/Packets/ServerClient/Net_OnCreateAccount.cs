/*
 * Replies to account creation with the player id, a success flag and a message, written and read
 * in that order after the type byte. Unlike the character selection reply, all three fields are
 * always read.
 */
using LiteNetLib.Utils;
using NetworkShared;

namespace Networkshared.Packets.ServerClient;

public struct Net_OnCreateAccount : INetPacket
{
    public PacketType Type => PacketType.OnCreateAccount;
    public string PlayerId { get; set; }
    public bool Success { get; set; }
    public string Message { get; set; }

    public void Deserialize(NetDataReader reader)
    {
        PlayerId = reader.GetString();
        Success = reader.GetBool();
        Message = reader.GetString();
    }

    public void Serialize(NetDataWriter writer)
    {
        writer.Put((byte)Type);
        writer.Put(PlayerId);
        writer.Put(Success);
        writer.Put(Message);
    }
}
